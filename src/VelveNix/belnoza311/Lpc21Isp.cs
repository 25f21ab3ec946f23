/*
 * Drives a serial in-system-programming dialogue with a microcontroller through one
 * SmartSerialPort set to 115200 baud, 8 data bits, no parity, one stop bit and XOn/XOff.
 * Synchronize performs the opening handshake: it sends '?', echoes the sync text and sends the
 * frequency line. SendToRam reads a whole image, then sends it into RAM with SendBuffToRam as
 * uuencoded lines with group checksums, raising Sending for each line, and finally issues a go
 * command. The chip echoes each command, so the code waits for its own echo before it reads the
 * status reply.
 */
using System;
using System.Text;
using System.IO;
using SerialLib;


namespace VelveNix.belnoza311
{
  internal class Lpc21Isp
  {
    private readonly string synchronized = "Synchronized\r\n";
    private readonly string OK = "OK\r\n";
    private readonly string frequency = "22118\r\n";
    private readonly string unlock = "U 23130\r\n";

    /// <summary>
    /// The status code the chip sends back for a successful command; it is written as text followed
    /// by CR LF.
    /// </summary>
    private const int CMD_SUCCESS = 0;

    public event EventHandler Synchronizing;
   
    protected virtual void OnSynchronizing(EventArgs e)
    {
      if (Synchronizing != null)
        Synchronizing(this, e);
    }
    protected virtual void OnSynchronizing()
    {
      OnSynchronizing(new EventArgs());
    }
    public delegate void SendingEventHandler(object sender, LpcSendingEventArgs args);
    
    public event SendingEventHandler Sending;

    protected virtual void OnSending(LpcSendingEventArgs args)
    {
      if (Sending != null)
        Sending(this, args);
    }
    
    private SmartSerialPort ssp;

    /// <summary>
    /// Uses a fixed COM11 port; the other constructor takes the port name.
    /// </summary>
    public Lpc21Isp()
    {
      SerialSettings settings = new SerialSettings();
      settings.Comport = "COM11";
      settings.Baudrate = 115200;
      settings.Databits = 8;
      settings.Parity = System.IO.Ports.Parity.None;
      settings.Stopbits = System.IO.Ports.StopBits.One;
      settings.Handshake = System.IO.Ports.Handshake.XOnXOff;
      ssp = new SmartSerialPort(settings);
      // Close before Open resets a port that may already be open. Any exception is discarded, so
      // the object is built even if the port did not open.
      try
      {
        ssp.Close();
        ssp.Open();
      }
      catch (Exception) { }
    }

    public Lpc21Isp(string comport)
    {
      SerialSettings settings = new SerialSettings();
      settings.Comport = comport;
      settings.Baudrate = 115200;
      settings.Databits = 8;
      settings.Parity = System.IO.Ports.Parity.None;
      settings.Stopbits = System.IO.Ports.StopBits.One;
      settings.Handshake = System.IO.Ports.Handshake.XOnXOff;
      ssp = new SmartSerialPort(settings);
      try
      {
        ssp.Close();
        ssp.Open();
      }
      catch (Exception) {}
    }

    public void Close()
    {
      ssp.Close();
    }
    
    public Boolean Unlock()
    {
      ssp.Write(unlock);

      // A reply of "0\r\n" is the same text as CMD_SUCCESS followed by CR LF.
      return ssp.WaitForString("0\r\n");
    }

    /// <summary>
    /// Read first two bytes of boot-code. This value is sent by the ISP to the host to indicate boot code version. The version is coded as follows: 
    /// Major-version.Minor-version, in hex format, e.g. if ISP sends value 0x13 the major version is 0x1 and the minor version is 0x3. 
    /// After receiving the boot code the host will decide if it operates at correct level.
    /// </summary>
    public string ReadBootCode()
    {
      ssp.Write("K\r\n");
      string k;
      // No answer gives null.
      if (!ssp.WaitForString("K\\r\\n0\\r\\n\\d\\d", new TimeSpan(0, 0, 5), true, out k))
        return null;
      // The matched text begins with the echo "K\r\n0\r\n", which is six characters, so the two
      // version digits start at index 6.
      return k.Substring(6, 2);
    }

    /// <summary>
    /// Used to identify the version of programming device. It consists of a few letters.
    /// </summary>
    /// <returns></returns>
    public string ReadPartID()
    {
      ssp.Write("J\r\n");
      string partid;
      // The result of the wait is not checked, so the caller gets whatever text the wait put in
      // partid.
      ssp.WaitForString("J\\r\\n0\\r\\n.*", new TimeSpan(0, 0, 2), true, out partid);
      return partid;
    }

    public Boolean Synchronize()
    {
      Boolean rtn = false;
      // Allows five tries of one second each, so the loop gives up after about five seconds of
      // silence.
      Int32 attempts = 5;

      ssp.TextMode(true);
      OnSynchronizing();

      String buffer;
      //pre-sync after flash and others junk
      do
      {
        ssp.Write("?"); //send one char
        rtn = ssp.WaitForString(synchronized,
            new TimeSpan(0, 0, 1), false, out buffer);
        attempts--;
      }
      while (rtn == false && attempts > 0);

      // write
      if (rtn) ssp.Write(synchronized);
      // read
      if (rtn) rtn = ssp.WaitForString(OK);
      // write
      if (rtn) ssp.Write(frequency);
      // read
      if (rtn) rtn = ssp.WaitForString(OK, new TimeSpan(0, 0, 3), false, out buffer);

      return rtn;
    }

    /// <summary>
    /// Returns true once the go command is written; no reply to that command is read.
    /// </summary>
    public bool SendToRam(Stream stream)
    {
      BufferedStream strm = new BufferedStream(stream);
      // Sized from Length, so the stream must report its length.
      char[] sendBuff = new char[strm.Length];
      int address = 0x40000500;
      int sectorLength = 512;
      int length = 0;
      int index = 0;
      int position = 0;
      // Read the file in a one shot
      do
      {
        position = strm.ReadByte();
        if (position != -1 && index < sendBuff.Length)
        {
          sendBuff[index] = (char)position;
        }
        index++;
      } while (position != -1);

      // The bytes after the first 512 go to 0x40000500. A 1024-byte image gives length 512,
      // covering bytes 512 to 1023.
      length = (sendBuff.Length - sectorLength);

      //sending prologue start
      ssp.Write("W " + address + " " + length + "\r\n");
      ssp.WaitForString("W " + address + " " + length + "\r\n");
      bool rtn = ssp.WaitForString(CMD_SUCCESS + "\r\n");
      ssp.TextMode(false);

      if (rtn == false) return false;

      if (!SendBuffToRam(sendBuff, sectorLength, address, length)) return false;

      ssp.TextMode(true);
      // Next, the first 288 bytes of the image go to the start of RAM, 0x40000000, which is also
      // where the go command starts execution.
      ssp.Write("W " + 0x40000000 + " " + 288 + "\r\n");
      ssp.WaitForString("W " + 0x40000000 + " " + 288 + "\r\n");
      rtn = ssp.WaitForString(CMD_SUCCESS + "\r\n");
      ssp.TextMode(false);

      if (rtn == false) return false;

      if (!SendBuffToRam(sendBuff, 0, 0x40000000, 288)) return false;
      ssp.TextMode(true);
      ssp.Write("G " + 0x40000000 + " A\r\n");

      return rtn;
    }

    /// <summary>
    /// Returns false when the chip does not acknowledge a group's checksum with OK.
    /// </summary>
    private bool SendBuffToRam(char[] sendBuff, int buffOffset, int address, int length)
    {
      int sendCnt = 0;
      int checksum = 0;
      int MAXLENGTHLINE = 45;
      // Check given values
      if (buffOffset + length > sendBuff.Length) return false;

      int todo = length;
      while (todo > 0)
      {
        StringBuilder sbLine = new StringBuilder();
        int charInLine = Math.Min(MAXLENGTHLINE, todo);
        string encoded = uuEncode(new String(sendBuff, buffOffset, charInLine));

        for (int i = buffOffset; i < buffOffset + charInLine; i++)
        {
          checksum += sendBuff[i];
        }
        todo -= charInLine;
        // The line-length character is the byte count plus 32, so a full 45-byte line starts with
        // 'M'.
        sbLine.Append((char)(charInLine + 32));
        sbLine.Append(encoded);

        ssp.Write(sbLine.ToString() + "\r\n");
        OnSending(new LpcSendingEventArgs(charInLine));
        System.Threading.Thread.Sleep(10);
        // The short pause lets the chip's echo of the line arrive, and ReadExisting then discards
        // it before the next line.
        ssp.ReadExisting();
        buffOffset += charInLine;

        sendCnt++;
        if (sendCnt == 20)
        {
          ssp.ReadExisting();
          ssp.TextMode(true);
          ssp.Write(checksum + "\r\n");
          // The chip echoes the checksum before it answers, so the echo is consumed first.
          ssp.WaitForString(checksum + "\r\n");
          if (!ssp.WaitForString(OK)) return false;
          ssp.TextMode(false);
          checksum = 0;
          sendCnt = 0;
        }
      }

      if (sendCnt != 0)
      {
        ssp.ReadExisting();
        ssp.TextMode(true);
        ssp.Write(checksum + "\r\n");
        ssp.WaitForString(checksum + "\r\n");
        if (!ssp.WaitForString(OK)) return false;
        ssp.TextMode(false);
        checksum = 0;
      }
      return true;
    }

    /// <summary>
    /// Does the reverse of uuEncode. Backticks become spaces again, and each group of four
    /// characters yields three.
    /// </summary>
    private string uuDecode(string sBuffer)
    {
      String sResult = string.Empty;
      sBuffer = sBuffer.Replace('`', ' ');
      int sLength = sBuffer.Length;

      for (int i = 1; i <= sLength; i += 4)
      {
        sResult = sResult + (char)(((Convert.ToChar(sBuffer.Substring(i - 1, 1)) - 32) * 4) + ((Convert.ToChar(sBuffer.Substring(i, 1)) - 32) / 16));
        sResult = sResult + (char)((Convert.ToChar(sBuffer.Substring(i, 1)) % 16) * 16 + (Convert.ToChar(sBuffer.Substring(i + 1, 1)) - 32) / 4);
        sResult = sResult + (char)((Convert.ToChar(sBuffer.Substring(i + 1, 1)) % 4) * 64 + Convert.ToChar(sBuffer.Substring(i + 2, 1)) - 32);
      }
      return sResult;
    }

    private string uuEncode(string sBuffer)
    {
      String sResult = string.Empty;
      // Pads the input with spaces to a multiple of three, so every group has three input
      // characters.
      if (sBuffer.Length % 3 != 0)
      {
        String sPadding = new String(' ', (3 - sBuffer.Length % 3));
        sBuffer += sPadding;
      }

      int sLength = sBuffer.Length;
      // Each 3 bytes become four 6-bit values, each plus 32. For "Cat" (67, 97, 116) the values
      // are 16, 54, 5 and 52, which gives "0V%T".
      for (int i = 1; i <= sLength; i += 3)
      {
        sResult = sResult + (char)((Convert.ToChar(sBuffer.Substring(i - 1, 1)) / 4) + 32);
        sResult = sResult + (char)(((Convert.ToChar(sBuffer.Substring(i - 1, 1)) % 4 * 16) + (Convert.ToChar(sBuffer.Substring(i, 1)) / 16)) + 32);
        sResult = sResult + (char)(((Convert.ToChar(sBuffer.Substring(i, 1)) % 16 * 4) + (Convert.ToChar(sBuffer.Substring(i + 1, 1)) / 64)) + 32);
        sResult = sResult + (char)((Convert.ToChar(sBuffer.Substring(i + 1, 1))) % 64 + 32);
      }

      // A 6-bit value of zero would encode as a space, so spaces are sent as backticks.
      sResult = sResult.Replace(' ', '`');
      return sResult;
    }
  }
}
