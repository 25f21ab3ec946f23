using System;
using System.IO;

namespace ionic.utils.zip
{
	/// <summary>
	/// Table-driven CRC-32 using the reflected polynomial 0xEDB88320, the variant used by zip and
	/// Ethernet.
	/// </summary>
	public class CRC32
	{
    #region private members
    private const int BUFFER_SIZE = 8192;
    private UInt32[] crc32Table;
    private int _TotalBytesRead;
    #endregion

    #region Properties

    public Int32 TotalBytesRead
    {
      get { return _TotalBytesRead; }
    }

    #endregion

    /// <summary>
    /// Calculate the CRC32 for the entire contents of the given stream.
    /// </summary>
    /// <param name="input">The stream over which to calculate the CRC32</param>
    /// <returns>the CRC32 calculation</returns>
    public UInt32 GetCrc32(System.IO.Stream input)
    {
      return GetCrc32AndCopy(input, null);
    }


    /// <summary>
    /// Calculate the CRC32 for the entire contents of the stream, while also writing the 
    /// input stream to the output stream.
    /// </summary>
    /// <param name="input">The input stream from which to read data.</param>
    /// <param name="output">The output stream to which to write the read data.</param>
    /// <returns>The CRC32 calculation for the stream data that was read.</returns>
    public UInt32 GetCrc32AndCopy(System.IO.Stream input, System.IO.Stream output)
    {
      UInt32 crc32Result;
      // The value starts at all ones and is inverted at the end, so an empty stream gives 0.
      crc32Result = 0xFFFFFFFF;
      byte[] buffer = new byte[BUFFER_SIZE];
      int readSize = BUFFER_SIZE;

      // This is reset on every call, so TotalBytesRead covers only the last stream.
      _TotalBytesRead = 0;
      int count = input.Read(buffer, 0, readSize);
      // Each chunk is copied before it is folded in, and a zero count copies nothing. The output
      // receives exactly the bytes that were read.
      if (output != null) output.Write(buffer, 0, count);
      _TotalBytesRead += count;
      while (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
        }
        count = input.Read(buffer, 0, readSize);
        if (output != null) output.Write(buffer, 0, count);
        _TotalBytesRead += count;
      }

      return ~crc32Result;
    }

		/// <summary>
		/// Create an instance of the CRC32 class, using the default polynomial.
		/// </summary>
		public CRC32()
		{
      unchecked
      {
        // pre-initialize the crc table for speed of lookup.
        crc32Table = new UInt32[256];
        UInt32 poly = (UInt32)0xEDB88320;
        UInt32 temp = 0;
        // Entry i is the CRC of the single byte i, built by eight shift-and-XOR steps.
        for (UInt32 i = 0; i < crc32Table.Length; ++i)
        {
          temp = i;
          for (int j = 8; j > 0; --j)
          {
            if ((temp & 1) == 1)
            {
              temp = (uint)((temp >> 1) ^ poly);
            }
            else
            {
              temp >>= 1;
            }
          }
          crc32Table[i] = temp;
        }
      }
		}
	}
}
