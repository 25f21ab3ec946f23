using System;
using System.IO.Ports;
using SerialLib;

namespace VelveNix
{
    /// <summary>
    /// Drives the text-mode bootloader prompt over a SmartSerialPort. The constructor sets the
    /// port's NewLine to CR LF.
    /// </summary>
    public class Bootloader
    {

        private string bootCommand = "b";
        private string eraseCommand = "e";
        private string baudCommand = "r";
        private string xmodemCommand = "x";
        private string helpCommand = "?";

        public SmartSerialPort Ssp;

        public static SerialSettings SerialSettingsBootloader = new SerialSettings("COM1",
                57600, 8, Parity.None, StopBits.One, Handshake.None);

        public Bootloader(SmartSerialPort ssp)
        {
            this.Ssp = ssp;
            this.Ssp.NewLine = "\r\n";
        }

        /// <summary>
        /// Boot SPA from bootloader
        /// </summary>
        /// <param name="address">Address for booting.</param>
        /// <returns>Always true.</returns>
        public bool Boot(UInt32 address)
        {
            Ssp.Mode = Mode.TEXT_MODE;
            // The address is sent as unpadded hex without a prefix, e.g. 0x08008000 becomes "b
            // 8008000".
            Ssp.WriteLine(
                String.Format("{0} {1}", bootCommand, address.ToString("X"))
                );
            return true;
        }

        public bool Enter()
        {
            bool found = false;

            DateTime waitTime = DateTime.Now.AddSeconds(10);

            Ssp.Mode = Mode.TEXT_MODE;

            // Sends "?" on every pass and looks for the "OWS>" prompt for up to 10 s.
            while (waitTime > DateTime.Now && !found)
            {
                this.Help();
                Ssp.WaitForString("OK", new TimeSpan(0, 0, 0, 0, 10), false);
                found = Ssp.WaitForString("OWS>", new TimeSpan( 0, 0, 0, 0, 10), false);
            }

            // Only the result of the second empty-line prompt check is returned; the loop result
            // is overwritten.
            Ssp.DiscardInBuffer();
            Ssp.WriteLine("");
            found = Ssp.WaitForString("OWS>", new TimeSpan(0, 0, 0, 0, 100), false);
            Ssp.WriteLine("");
            found = Ssp.WaitForString("OWS>", new TimeSpan(0, 0, 0, 0, 100), false);

            return found;
        }

        public bool Help()
        {
            Ssp.Mode = Mode.TEXT_MODE;
            Ssp.WriteLine(
                helpCommand
                );
            return true;            
        }

        public bool EraseFlash(Int32 startAddress, Int32 size)
        {
            Ssp.Mode = Mode.TEXT_MODE;
            Ssp.WriteLine(
                String.Format("{0} {1} {2}", eraseCommand, startAddress.ToString("X"), size.ToString("X"))
                );
            return true;
        }

        /// <summary>
        /// Set the baud rate
        /// </summary>
        /// <param name="newBaudrate">The new baud rate.</param>
        /// <remarks>This function has a side effect on the serial port
        /// instance it has been working on. After a successful change in baud
        /// rate, the serial port is reopened with the new baud rate.</remarks>
        /// <returns>true if the baud rate change was successful, otherwise
        /// false.</returns>
        public bool SetBaudrate(Int32 newBaudrate)
        {
            Ssp.Mode = Mode.TEXT_MODE;
            String writeStr = String.Format("{0} {1}", baudCommand,
                newBaudrate.ToString("X"));
            // The rate is sent in hex, e.g. 921600 is sent as "r E1000".
            Ssp.WriteLine(writeStr);
            
            // Wait for OK string
            bool found = Ssp.WaitForString("OK");

            // Now reopen at new baudrate and we are done. We need to set the
            // internal baud rate variable here or the GetMaxBaudrate func
            // won't work if user calls it later.
            Ssp.Close();
            // The port is reopened even when "OK" never came, so it always ends at the new rate.
            Ssp.BaudRate = newBaudrate;
            Ssp.Open();

            return found;
        }

        /// <summary>
        /// Write stream to memory using xmodem command
        /// </summary>
        /// <param name="stream">Stream with data to be writen</param>
        /// <param name="address">address to write at</param>
        /// <returns>true if successful</returns>
        public bool WriteToMemory(System.IO.Stream stream, UInt32 address)
        {
            Ssp.Mode = Mode.TEXT_MODE;
            string writeStr = String.Format("{0} {1}", xmodemCommand, address.ToString("X"));
            Ssp.WriteLine(writeStr);

            // Waits for the end of the echoed command line, then for "C", which an XModem receiver
            // sends to request a CRC transfer; a lowercase "c" in other text does not count.
            if (!Ssp.WaitForString("\r"))
                return false;

            if (!Ssp.WaitForString("(?-i)C", true))
                return false;
            return Ssp.XModemSend(stream);
        }
    }
}
