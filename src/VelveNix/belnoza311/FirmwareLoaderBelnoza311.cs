/*
 * Drives a full belnoza311 firmware load over one serial port and reports progress and outcome
 * through the base class events. The stream overloads sum the payload sizes into a progress total,
 * open the port, then put the bootloader on the module by one of two paths. Rescue mode uses LPC
 * ISP; normal mode switches to text mode, enters AT and XModem modes and sends the bootloader by
 * XModem. Both paths then reopen the port without handshake and poll the bootloader for OK. They
 * optionally erase flash and raise the baud rate, XModem-send the bgw image and the application,
 * optionally dump SPI flash, and finish with "b 0". Each failure reports a FAILED status and calls
 * exitFirmwareLoading.
 */
using System;
using System.Linq;
using System.Text;
using SerialLib;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;

namespace VelveNix.belnoza311
{
    /// <summary>
    /// Loader for belnoza311 modules. It sends the bootloader over XModem (normal mode) or LPC ISP
    /// (rescue mode), then uses that bootloader's text commands to erase, load radio and
    /// application firmware and start the application.
    /// </summary>
    public class FirmwareLoaderBelnoza311 : FirmwareLoader
    {
        /// <summary>
        /// Empty by default. LoadFirmware(bool) does nothing at all while no file exists under this
        /// name.
        /// </summary>
        private string mCbzFileName = "";
        /// <summary>
        /// Size of the SPI flash dump in bytes. It is added to the progress total and also sizes
        /// the dump buffer.
        /// </summary>
        private const int SPIdumpNbrOfBytes = 524288;

        /// <summary>
        /// Set by the bootloader-plus-dump overload and not cleared afterwards. The dump itself
        /// runs only when a dump stream is also passed in.
        /// </summary>
        public bool DumpSPIFlash = false;

        public override string CbzFileName
        {
            get
            {
                return mCbzFileName;
            }

            set
            {
                this.mCbzFileName = value;
            }
        }

        /// <summary>
        /// Both the XModem and LPC handlers forward sentBytes to the progress event. The total
        /// announced at start is therefore counted in bytes.
        /// </summary>
        private void XModemDownloadHandler(object sender, XModemSendEventArgs args)
        {
            OnFirmwareDownloading(args.sentBytes);
        }

        private void LpcSendingHandler(object sender, LpcSendingEventArgs args)
        {
            OnFirmwareDownloading(args.sentBytes);
        }

        private void LpcSynchronizingEventHandler(object sender, EventArgs args)
        {
            OnSynchronizing();
        }

        /// <summary>
        /// Thread-pool style entry point; stateinfo is ignored and every exception ends the load
        /// with a failure status, so failures show up through status events.
        /// </summary>
        public override void LoadFirmware(object stateinfo)
        {
            try
            {
                // A null file name ends the call quietly, with no status event.
                if (this.CbzFileName != null)
                {
                    this.LoadFirmware(true);
                }
            }
            catch (Exception e)
            {
                OnFirmwareDownloadStatus(StatusMode.FAILED, "Failed. " + e.Message);
                exitFirmwareLoading();
            }
        }

        /// <summary>
        /// Same as the overload above, but for direct calls; exceptions are reported the same way.
        /// </summary>
        public void LoadFirmware()
        {
            try
            {
                if (this.CbzFileName != null)
                {
                    this.LoadFirmware(true);
                }
            }
            catch (Exception e)
            {
                OnFirmwareDownloadStatus(StatusMode.FAILED, "Failed. " + e.Message);
                exitFirmwareLoading();
            }
        }

        /// <summary>
        /// The value of haveCbz is not read; it only selects this overload. mVersion is set from
        /// the manifest before any status message uses it.
        /// </summary>
        public void LoadFirmware(bool haveCbz)
        {
                if (File.Exists(this.CbzFileName))
                {
                    CbzFileBelnoza311 cbzFile = new CbzFileBelnoza311(this.CbzFileName);

                    this.mVersion = cbzFile.Manifest.Version;

                    this.LoadFirmware(cbzFile.Bootloader, cbzFile.ApplicationBin, cbzFile.BGWFirmware);
                }                
        }

        public void LoadFirmware(string filename)
        {
            this.CbzFileName = filename;
            this.LoadFirmware(true);
        }

        public void LoadFirmware(Stream bootloader_i, Stream dumpFile_i)
        {
            DumpSPIFlash = true;
            LoadFirmware(bootloader_i, null, null, dumpFile_i);
        }

        public void LoadFirmware(Stream bootloader_i, Stream application_i, Stream bgwFirmware_i)
        {
            LoadFirmware(bootloader_i, application_i, bgwFirmware_i, null);
        }

        public void LoadFirmware(Stream bootloader_i, Stream application_i, Stream bgwFirmware_i, Stream dumpFile_i)
        {
            BufferedStream bootloader = null;
            BufferedStream application = null;
            BufferedStream bgw = null;
            BufferedStream dumpFile = null;

            //Calc total size of application to be loaded. Needed to update progressbar later.
            int totalSize = 0;

            // Without a bootloader the call returns at once, with no status event and no
            // exitFirmwareLoading.
            if (null == bootloader_i)
            {
                return;
            }
            bootloader = new BufferedStream(bootloader_i);
            // Example: a 9,000-byte bootloader, a 120,000-byte application and a 220,000-byte bgw
            // image give a total of 349,000. A dump adds a fixed 524,288, because its size is not
            // read from the stream.
            totalSize += (int)bootloader.Length;
            bootloader.Seek(0, SeekOrigin.Begin);

            if (application_i != null)
            {
                application = new BufferedStream(application_i);
                totalSize += (int)application.Length;
                application.Seek(0, SeekOrigin.Begin);
            }

            if (bgwFirmware_i != null)
            {
                bgw = new BufferedStream(bgwFirmware_i);
                totalSize += (int)bgw.Length;
                bgw.Seek(0, SeekOrigin.Begin);
            }

            if (dumpFile_i != null)
            {
                dumpFile = new BufferedStream(dumpFile_i);
                totalSize += SPIdumpNbrOfBytes;
            }


            // The port is opened with 3 s read and write timeouts. If opening fails, the load
            // reports FAILED and stops.
            mSsp = new SmartSerialPort(SerialSettings);
            try
            {
                mSsp.WriteTimeout = 3000;
                mSsp.ReadTimeout = 3000;
                mSsp.Open();
            }
            catch (Exception)
            {
                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Could not open " + mSsp.PortName));
                exitFirmwareLoading();
                return;
            }
            //write start text
            OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                            mSsp.PortName + " Connected. Preparing download..."));

            OnSynchronizing();
            // The XModem progress hook is attached before the paths split, so the normal-mode
            // bootloader send also moves the progress bar.
            mSsp.XModemSendEvent += new SmartSerialPort.XModemSendEventHandler(XModemDownloadHandler);



            if (LoadMode == LoadingMode.RESCUE)
            {
                string _boardVersion = null;

                // The serial port is closed so that Lpc21Isp can open the same COM port itself.
                // The steps then run in this order: synchronize, unlock, read boot code, read part
                // id, send the bootloader to RAM. Any failure closes the ISP connection, reports
                // FAILED and stops.
                mSsp.Close();
                Lpc21Isp lpc_download = new Lpc21Isp(SerialSettings.Comport);

                // Adding events
                lpc_download.Synchronizing += new EventHandler(LpcSynchronizingEventHandler);
                lpc_download.Sending += new Lpc21Isp.SendingEventHandler(LpcSendingHandler);



                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                        mSsp.PortName + " Synchronizing... Put the module in rescue mode!"));

                bool success = lpc_download.Synchronize();
                if (!success)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Please put the module in rescue mode!"));
                    lpc_download.Close();
                    exitFirmwareLoading();
                    return;
                }
                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                        mSsp.PortName + " Synchronized!"));

                success = lpc_download.Unlock();
                if (!success)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Could not unlock module!"));
                    lpc_download.Close();
                    exitFirmwareLoading();
                    return;
                }


                // Both reads only have to return non-null; their values are overwritten and not
                // used further.
                _boardVersion = lpc_download.ReadBootCode();
                if (_boardVersion == null)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Could not get data from module (bootcode)"));
                    lpc_download.Close();
                    exitFirmwareLoading();
                    return;
                }

                _boardVersion = lpc_download.ReadPartID();
                if (_boardVersion == null)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Could not get data from module (part id)"));
                    lpc_download.Close();
                    exitFirmwareLoading();
                    return;
                }

                // Progress starts only after the module has answered the ISP handshake.
                OnFirmwareDownloadStart(new FirmwareDownloadStartEventArgs(totalSize));
                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                        "Downloading firmware version " + mVersion));

                if (!lpc_download.SendToRam(bootloader))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Could not send bootloader to module!"));
                    lpc_download.Close();
                    exitFirmwareLoading();
                    return;
                }

                lpc_download.Close();
                mSsp.Close();
            }
            else
            {
                // Text mode is on for the AT exchange and switched off before the binary XModem
                // send of the bootloader.
                mSsp.TextMode(true);

                bool success = enterAtMode();
                if (!success)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Please restart the module check your serial settings!"));
                    exitFirmwareLoading();
                    return;
                }

                success = enterXmodemMode();
                if (!success)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                            "Failed. Please restart the module check your serial settings!"));
                    exitFirmwareLoading();
                    return;
                }

                mSsp.TextMode(false);

                OnFirmwareDownloadStart(new FirmwareDownloadStartEventArgs(totalSize));

                // If the bootloader does not start after this send, the OK poll below reports
                // failure after its ten tries.
                mSsp.XModemSend(bootloader);
                mSsp.Close();
            }

            // The bootloader is spoken to without handshake, in a copy of SerialSettings, so later
            // loads that reuse these settings keep theirs.
            SerialSettings bootloaderSettings = new SerialSettings(SerialSettings);
            bootloaderSettings.Handshake = Handshake.None;
            // Both paths meet here; from this point the module is addressed through the
            // bootloader's text commands.
            mSsp.Open(bootloaderSettings);
            mSsp.TextMode(true);

            //Wait for "OK"
            mSsp.Write("?\r");
            // This polls "?" once a second until the bootloader answers "OK", for up to 10 s.
            int polls = 10;
            while (!mSsp.WaitForString("OK", new TimeSpan(0, 0, 1), false))
            {
                if (--polls == 0)
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed. Restart module and try again."));
                    exitFirmwareLoading();
                    return;
                }
                mSsp.Write("?\r");
            }


            // Erase if enabled
            if (EraseFlashMemory)
            {
                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                            "Erasing flash memory..."));
                // The erase waits up to 10 s for OK. A failure stops the load before any data is
                // written.
                mSsp.Write("e 0x80000000 0x80000 \r");
                if (!mSsp.WaitForString("OK", new TimeSpan(0, 0, 10), false))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed to erase flash memory. Stopping..."));
                    exitFirmwareLoading();
                    return;
                }
            }


            //Increase download speed
            if (MaximizeLoadSpeed)
            {
                // The rate is sent as lowercase hex with no prefix; for example, 115200 goes out
                // as "r 1c200". OK is awaited at the old rate, then the port is reopened at the
                // new one.
                int newBaudRate = mSsp.GetMaxBaudRate();
                string newBaudRateHex = System.Convert.ToString(newBaudRate, 16);
                mSsp.Write("r " + newBaudRateHex + "\r");
                if (!mSsp.WaitForString("OK", new TimeSpan(0, 0, 10), false))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed. Restart module and try again."));
                    exitFirmwareLoading();
                    return;
                }
                mSsp.TextMode(false);
                mSsp.Close();
                mSsp.BaudRate = newBaudRate;
                mSsp.Open();
            }
            Thread.Sleep(1000);


            //Write application and firmware
            if (bgw != null || application != null)
            {
                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                    "Downloading firmware version " + mVersion));
            }
            if (bgw != null)
            {
                mSsp.TextMode(true);
                mSsp.Write("x 80000000\r");
                // (?-i) is the .NET regex inline option that turns off case-insensitive matching,
                // so only an uppercase C is accepted.
                if (!mSsp.WaitForString("(?-i)C", new TimeSpan(0, 0, 10), true))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed. Restart module and try again."));
                    exitFirmwareLoading();
                    return;
                }
                mSsp.TextMode(false);
                if (!mSsp.XModemSend(bgw))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed. Restart module and try again."));
                    exitFirmwareLoading();
                    return;
                }
                Thread.Sleep(1000);
            }
            if (application != null)
            {
                mSsp.TextMode(true);
                mSsp.Write("x 0\r");
                if (!mSsp.WaitForString("(?-i)C", new TimeSpan(0, 0, 10), true))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed. Restart module and try again."));
                    exitFirmwareLoading();
                    return;
                }
                mSsp.TextMode(false);
                if (!mSsp.XModemSend(application))
                {
                    OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.FAILED,
                        "Failed. Restart module and try again."));
                    exitFirmwareLoading();
                    return;
                }
                Thread.Sleep(1000);
            }

            mSsp.TextMode(true);

            // Dump external SPI FLASH to dumpFile
            // Used for bringup of module only
            // RTS must be disabled for this functionality to work with current fw
            if (DumpSPIFlash && dumpFile != null)
            {
                // Handshake is switched off for the dump and set to RequestToSend afterwards. The
                // port therefore ends with RTS handshake even if this load began without it.
                mSsp.Close();
                mSsp.Handshake = System.IO.Ports.Handshake.None;
                mSsp.Open();
                StringBuilder sb = new StringBuilder(2*1024*1024);
                uint startAddress = 0x80000000;
                uint nbrOfBytes = SPIdumpNbrOfBytes; // 512kbytes = 4Mbit
                int packetnbr = 0;
                byte[] buffer = new byte[SPIdumpNbrOfBytes];

                mSsp.TextMode(false);

                OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                    "Dumping memory!"));

                // Address and length are sent in uppercase hex, giving "d 80000000 80000" for
                // 524,288 bytes.
                mSsp.Write(String.Format("d {0} {1}\r", startAddress.ToString("X"), nbrOfBytes.ToString("X")));



                int i = 0;
                mSsp.NewLine = "\r\n";
                mSsp.ReadLine(); // remove echo
                String line;
                // 32 × 1024 lines of 16 bytes make 524,288 bytes. Each line reports 16 units of
                // progress, which matches the bytes added to totalSize.
                while (i < (32 * 1024))
                {
                    line = mSsp.ReadLine();
                    sb.Append(line);
                    i++;
                    OnFirmwareDownloading(new FirmwareDownloadingEventArgs(16));
                }

                // Each match is 16 hex pairs, each followed by a space, so byte i starts at
                // character i*3; "0A FF ..." yields 0x0A, then 0xFF. Match k fills buffer bytes
                // k*16 through k*16+15.
                Regex r = new Regex("([0-9A-F]{2} ){16}", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
                MatchCollection m = r.Matches(sb.ToString());

                packetnbr = 0;
                foreach(Match z in m)
                {
                    i = 0;
                    while(i < 16)
                    {
                        buffer[packetnbr*16 +i] = byte.Parse(z.Value.Substring(i*3, 2), NumberStyles.HexNumber);
                        i++;
                    }

                    packetnbr++;
                }

                // The whole 524,288-byte buffer is written regardless of how many matches were
                // found. The dump stream is closed here.
                dumpFile.Write(buffer, 0, buffer.Length);
                dumpFile.Close();

                mSsp.Close();
                mSsp.Handshake = System.IO.Ports.Handshake.RequestToSend;
                mSsp.Open();
                      
            }



            //Go to application
            mSsp.Write("b 0\r");

            OnFirmwareDownloadStatus(new FirmwareDownloadStatusEventArgs(StatusMode.INFO,
                    "Firmware download complete! Version: " + mVersion));
            mSsp.TextMode(false);

            exitFirmwareLoading();
        }
        /// <summary>
        /// Succeeds only if an uppercase C arrives within 5 s of sending the AT command.
        /// </summary>
        private bool enterXmodemMode()
        {
            //Wait for "C"
            mSsp.Write("at*amdbl=1\r");
            return mSsp.WaitForString("(?-i)C", new TimeSpan(0, 0, 5), true);
        }
    }
}
