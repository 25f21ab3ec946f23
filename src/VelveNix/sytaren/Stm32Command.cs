/*
 * Host side of a byte-level serial bootloader protocol over a SerialPort that the caller opens and
 * configures. StartByte sends the single 0x7F byte and treats a 0x79 reply as success. Each
 * command goes through WriteCommand, which sends the command byte with its complement and retries
 * until a 0x79 reply. Argument blocks then go through WritePacket, which appends an XOR checksum
 * and reads another reply byte. Multi-byte replies are collected by readNBytes. The command
 * methods throw when a step is refused, while StartByte turns every error into false.
 */
using System;
using System.IO.Ports;

namespace VelveNix.sytaren
{
    public class Stm32Command
    {
        /// <summary>
        /// Any exception, including a read timeout or a missing reply, becomes false, so callers
        /// only learn success or failure.
        /// </summary>
        public bool StartByte(SerialPort port)
        {
            bool ok = false;

            try
            {
                byte[] byte_buf = new byte[1];
                byte[] tbuf = new byte[1];

                tbuf[0] = 0x7f;

                port.Write(tbuf, 0, tbuf.Length);
                int noOfBytes = port.Read(byte_buf, 0, 1);

                if (noOfBytes != 1)
                    throw new Exception("Start byte was not acknowledged. System memory boot mode not active?");

                if (byte_buf[0] == 0x79)
                    ok = true;
                else
                    ok = false;
            }
            catch (Exception)
            {
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// The reply must announce exactly 11 in its length byte, after which 12 bytes are read.
        /// Only the first of them is returned as the version, and the result is whether the closing
        /// reply byte is 0x79.
        /// </summary>
        public bool Get(SerialPort port, out byte bootloaderVersion)
        {
            bool ok = WriteCommand(port, 0x00);
            if (!ok)
            {
                throw new Exception("Get command: initial NACK");
            }

            byte[] byteBuf = new byte[1];
            int noOfBytes = port.Read(byteBuf, 0, 1);
            if (noOfBytes != 1)
            {
                throw new Exception("Get command: Failed to read length parameter");
            }

            if (byteBuf[0] != 11)
            {
                throw new Exception("Get command: Unexpected length on version info field.");
            }

            byte[] rbuf;
            noOfBytes = readNBytes(port, byteBuf[0] + 1, out rbuf);
            if (noOfBytes != (byteBuf[0] + 1))
            {
                throw new Exception("Get command: Failed to read version info");
            }

            bootloaderVersion = rbuf[0];

            ok = ReadAck(port);

            return ok;
        }

        /// <summary>
        /// The device array receives length byte + 1 bytes; for example, a length byte of 1 gives a
        /// 2-byte id.
        /// </summary>
        public bool GetId(SerialPort port, out byte[] device)
        {
            int noOfBytes = 0;

            device = null;

            bool ok = WriteCommand(port, 0x02);
            if (!ok)
            {
                throw new Exception("GetId command: initial NACK");
            }

            byte[] byteBuf = new byte[1];
            noOfBytes = port.Read(byteBuf, 0, 1);
            if (noOfBytes != 1)
            {
                throw new Exception("GetId command: Failed to read length parameter");
            }

            // The length byte is N-1, so N+1 bytes follow.
            noOfBytes = readNBytes(port, byteBuf[0] + 1, out device);
            if (noOfBytes != (byteBuf[0] + 1))
            {
                throw new Exception("GetId command: Failed to read device id");
            }

            ok = ReadAck(port);

            return ok;
        }

        /// <summary>
        /// After the command itself is accepted, a second 0x79 reply is awaited.
        /// </summary>
        public bool Unprotect(SerialPort port)
        {
            bool ok = WriteCommand(port, 0x73);
            if (!ok)
            {
                throw new Exception("Uprotect command: initial NACK");
            }

            ok = ReadAck(port);
             
            return ok;
        }

        /// <summary>
        /// The banks are sent as a count byte N = length − 1, then the bank numbers, then a plain
        /// XOR checksum. For banks {2, 3} the bytes are 01 02 03 with checksum 01^02^03 = 0x00.
        /// </summary>
        public bool Erase(SerialPort port, byte[] banks)
        {
            byte[] buf = new byte[banks.Length + 1];

            // At most 256 banks, because N has to fit in the range 0–255.
            if (banks.Length > 256)
            {
                throw new Exception("Uprotect command: Too big data chunk");
            }

            bool ok = WriteCommand(port, 0x43);

            if (!ok)
            {
                throw new Exception("Erase command: Erase initial NACK");
            }

            buf[0] = (byte)(banks.Length - 1); // N
            for (int i = 0; i < banks.Length; i++)
            {
                buf[i + 1] = banks[i];
            }

            ok = WritePacket(port, buf, false);

            if (!ok)
            {
                throw new Exception("Uprotect command: Data NACK");
            }
            return ok;
        }

        public bool EraseAll(SerialPort port)
        {
            byte[] buf = new byte[1];

            bool ok = WriteCommand(port, 0x43);
            if (!ok)
            {
                throw new Exception("Erase command: Erase initial NACK");
            }

            // A single 0xFF takes the place of the bank list, and its checksum is inverted: ~0xFF
            // = 0x00.
            buf[0] = 0xff;

            ok = WritePacket(port, buf, true);
            if (!ok)
            {
                throw new Exception("Erase command: Data NACK");
            }

            return ok;
        }

        /// <summary>
        /// Same framing as Erase: count byte N = length − 1, bank numbers, plain XOR checksum.
        /// </summary>
        public bool Protect(SerialPort port, byte[] banks)
        {
            byte[] buf = new byte[banks.Length + 1];

            if (banks.Length > 256)
            {
                throw new Exception("Protect command: Too big data chunk");
            }

            bool ok = WriteCommand(port, 0x63);
            if (!ok)
            {
                throw new Exception("Protect command: initial NACK");
            }

            buf[0] = (byte)(banks.Length - 1); // N
            for (int i = 0; i < banks.Length; i++)
            {
                buf[i + 1] = banks[i];
            }

            ok = WritePacket(port, buf, false);
            if (!ok)
            {
                throw new Exception("Protect command: Data NACK");
            }

            return ok;
        }

        public bool Go(SerialPort port, UInt32 address)
        {
            byte[] buf = new byte[4];

            bool ok = WriteCommand(port, 0x21);
            if (!ok)
            {
                throw new Exception("Go command: initial NACK");
            }

            // The address goes out big-endian: 0x12345678 is sent as 12 34 56 78 with checksum
            // 12^34^56^78 = 0x08.
            buf[0] = (byte)((address & 0xff000000) >> 24);
            buf[1] = (byte)((address & 0x00ff0000) >> 16);
            buf[2] = (byte)((address & 0x0000ff00) >> 8);
            buf[3] = (byte)((address & 0x000000ff));

            // retries-- > 0 is tested after each refusal, so a start value of 10 allows one try
            // plus 10 resends, 11 sends at most.
            int retries = 10;
            do
            {
                ok = WritePacket(port, buf, false);
                if (ok)
                    break;
            } while (retries-- > 0);

            if (!ok)
            {
                throw new Exception("Go command: Address NACK");
            }

            return ok;
        }

        /// <summary>
        /// The address packet goes first, then the data with count byte N = length − 1. At most 256
        /// bytes fit in one call, so larger images have to be split into chunks by the caller.
        /// </summary>
        public bool WriteMemory(SerialPort port, UInt32 address, byte[] data)
        {
            byte[] b1 = new byte[4];
            byte[] b2 = new byte[data.Length + 1];

            if (data.Length > 256)
            {
                throw new Exception("WriteMemory command: Too big data chunk");
            }

            bool ok = WriteCommand(port, 0x31);
            if (!ok)
            {
                throw new Exception("WriteMemory command: initial NACK");
            }

            b1[0] = (byte)((address & 0xff000000) >> 24);
            b1[1] = (byte)((address & 0x00ff0000) >> 16);
            b1[2] = (byte)((address & 0x0000ff00) >> 8);
            b1[3] = (byte)((address & 0x000000ff));

            ok = WritePacket(port, b1, false);
            if (!ok)
            {
                throw new Exception("WriteMemory command: Address NACK");
            }

            b2[0] = (byte)(data.Length - 1); // N
            for (int i = 0; i < data.Length; i++ )
            {
                b2[i+1] = data[i];
            }

            ok = WritePacket(port, b2, false);
            if (!ok)
            {
                throw new Exception("WriteMemory command: Data NACK");
            }

            return ok;
        }

        public bool ReadMemory(SerialPort port, UInt32 address, int length, out byte[] data)
        {
            byte[] tbuf = new byte[1];
            byte[] ibuf = new byte[4];
            data = null;

            bool ok = WriteCommand(port, 0x11);
            if (!ok)
            {
                throw new Exception("ReadMemory command: initial NACK");
            }

            ibuf[0] = (byte)((address & 0xff000000) >> 24);
            ibuf[1] = (byte)((address & 0x00ff0000) >> 16);
            ibuf[2] = (byte)((address & 0x0000ff00) >> 8);
            ibuf[3] = (byte)((address & 0x000000ff));

            ok = WritePacket(port, ibuf, false);
            if (!ok)
            {
                throw new Exception("ReadMemory command: Address NACK");
            }

            // The length goes out as one byte N = length − 1 with an inverted checksum; 256 is
            // sent as FF 00. Only lengths from 1 to 256 fit in that byte.
            tbuf[0] = (byte)(length - 1);
            ok = WritePacket(port, tbuf, true);
            if (!ok)
            {
                throw new Exception("ReadMemory command: Data NACK");
            }

            // Returns true only when exactly length bytes arrived; every other outcome throws.
            int noOfBytes = readNBytes(port, length, out data);
            if (noOfBytes != length)
            {
                throw new Exception("ReadMemory command: Wrong number of bytes recieved");
            }

            return true;
        }

        /// <summary>
        /// Sends the command byte followed by its bitwise complement, so 0x31 goes out as 31 CE.
        /// The pair is resent, at most 11 times, until a reply byte is 0x79; false comes back after
        /// the last refusal.
        /// </summary>
        private bool WriteCommand(SerialPort port, byte buf)
        {
            byte[] tbuf = new byte[2];
            bool ok = false;
            int retries = 10;

            tbuf[0] = buf;
            tbuf[1] = (byte)~(buf);

            do
            {
                port.Write(tbuf,0, tbuf.Length);
                ok = ReadAck(port);
                if(ok)
                    break;
            }while(retries-- > 0);

            return ok;
        }

        /// <summary>
        /// Appends the XOR of all bytes, complemented when checkSumInverted is set. The result is
        /// whether the next reply byte is 0x79.
        /// </summary>
        private bool WritePacket(SerialPort port, byte[] buf, bool checkSumInverted)
        {
            byte csum = 0x00;
            byte[] tbuf = new byte[buf.Length + 1];

            int i;

            for (i = 0; i < buf.Length; i++)
            {
                tbuf[i] = buf[i];
                csum ^= buf[i];
            }

            if (checkSumInverted)
                csum = (byte)~csum;

            tbuf[i] = csum;

            port.Write(tbuf, 0, tbuf.Length);
            bool ok = ReadAck(port);

            return ok;
        }

        /// <summary>
        /// Reads one byte, and anything other than 0x79 gives false. A read timeout surfaces as the
        /// exception that SerialPort.Read throws.
        /// </summary>
        public bool ReadAck(SerialPort port)
        {
            byte[] buf = new byte[1];

            port.Read(buf, 0, 1);

            if (buf[0] == 0x79)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Calls Read again at the current offset to fill the buffer across partial reads. It
        /// returns the count so callers can compare it with the length they expected.
        /// </summary>
        private int readNBytes(SerialPort port, int length, out byte[] buf)
        {
            int readSoFar = 0;
            int read = 0;

            buf = new byte[length];

            do
            {
                read = port.Read(buf, readSoFar, (length - readSoFar));
                readSoFar += read;
            } while ( (readSoFar < length) || (read != 0) );

            return readSoFar;
        }
    }
}
