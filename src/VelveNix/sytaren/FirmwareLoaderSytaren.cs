/*
 * Loads firmware from a cbz archive into a module over one serial port, and builds such archives.
 * LoadFirmware opens the port, and in production mode first uses Stm32Command to sync, erase and
 * write the bootloader and factory settings regions, protect them, write forceBootMagic and jump
 * to startAddress; in normal mode it sends an AT command instead. Every mode that gets that far
 * then reopens the port with Bootloader's settings, enters its prompt, optionally erases flash and
 * raises the baud rate, sends the application by XModem and boots it. CbzFileSytaren extracts each
 * file the manifest lists into memory for these steps. Its static CreateCBZFile packs files and a
 * manifest into a new archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Resources;
using System.Threading;
using ionic.utils.zip;

using SerialLib;

namespace VelveNix.sytaren
{
    /// <summary>
    /// Loader for the sytaren modules. LoadFirmware runs the whole sequence and reports every
    /// outcome through the status events. On failure it calls exitFirmwareLoading and returns
    /// instead of throwing.
    /// </summary>
    public class FirmwareLoaderSytaren : FirmwareLoader
    {
        // StartAddress is where FW to modules on startup starts reading
        private UInt32 startAddress = 0x08000000;

        // ForceBootAddress+Magic is used to force boot-in-bootloader make it sound
        // updated firmware is present
        private UInt32 forceBootAddress = 0x08000fec;
        /// <summary>
        /// LoadFirmware writes these four bytes, in this order, at the address that ReadMemory
        /// returns from forceBootAddress, not at forceBootAddress itself.
        /// </summary>
        private Byte[] forceBootMagic = {0x7a, 0xe7, 0x0b, 0xfd};

        // Bootloader and factory settings must be write protected after
        // updating the modules
        private Byte[] mWriteProtectedBanks = {0, 1, 2, 3, 4, 5, 6, 7};

        // Pages to erase for bootloader and factory settings
        private Byte[] mBootloaderPages = { 0, 1, 2, 3, 4, 5, 6, 7 };
        /// <summary>
        /// Follows mBootloaderPages; LoadFirmware erases each listed page with its own Erase call,
        /// eight calls per region, before writing that region.
        /// </summary>
        private Byte[] mFactorySettingsPages = { 8, 9, 10, 11, 12, 13, 14, 15 };

        // Fixed addresses for bootloader and factory settings
        public static UInt32 BootloaderAddress = 0x08000000;
        /// <summary>
        /// Each region is 0x4000 bytes wide: 0x08004000 - 0x08000000 = 0x4000 and 0x08008000 -
        /// 0x08004000 = 0x4000, the same limit LoadFirmware checks before writing the bootloader or
        /// the factory settings, so neither can spill into the next region.
        /// </summary>
        public static UInt32 FactorySettingsAddress = 0x08004000;
        public static UInt32 ApplicationAddress = 0x08008000;
        /// <summary>
        /// LoadFirmware erases from here when EraseFlashMemory is set; ToString("X8") renders it as
        /// 80000000.
        /// </summary>
        public static UInt32 ExternalFlashAddress = 0x80000000;
        /// <summary>
        /// Differs from SerialSettingsProductionMode only in parity, None instead of Even.
        /// </summary>
        public static SerialSettings SerialSettingsRescueMode = new SerialSettings("COM1",
                                                             115200,
                                                             8,
                                                             Parity.None,
                                                             StopBits.One,
                                                             Handshake.None);
        /// <summary>
        /// For production mode LoadFirmware builds new SerialSettings from these and sets that new
        /// object's Comport to the open port's name.
        /// </summary>
        public static SerialSettings SerialSettingsProductionMode = new SerialSettings("COM1",
                                                             115200,
                                                             8,
                                                             Parity.Even,
                                                             StopBits.One,
                                                             Handshake.None);
        public static SerialSettings SerialSettingsNormalMode = new SerialSettings();
        /// <summary>
        /// One message for all three sync failures in the production branch.
        /// </summary>
        private String mSyncFailed = "Synchronization failed.";

        /// <summary>
        /// Assigned only by the CbzFileName setter; while it is null LoadFirmware stops with "No
        /// cbz file set."
        /// </summary>
        private CbzFileSytaren mCbzFile;
        private string mCbzFileName;

        /// <summary>
        /// Issues the production-mode commands (sync, erase, memory read and write, protect,
        /// unprotect, Go); each call is handed the port to use.
        /// </summary>
        private Stm32Command mCommand = new Stm32Command();

        #region Constructors
       
        public FirmwareLoaderSytaren() : base()
        {
        }

        /// <summary>
        /// A path that does not exist leaves both the file name and the loaded archive unset.
        /// </summary>
        public FirmwareLoaderSytaren(String cbzFileName) : base() 
        {
            CbzFileName = cbzFileName;
        }

        #endregion

        #region Properties

        public override string CbzFileName
        {
            get
            {
                return mCbzFileName;
            }
            set
            {
                // Paths that do not exist are ignored without error, so an earlier valid file
                // stays loaded; an existing path is read at once, because CbzFileSytaren extracts
                // every listed entry in its constructor, and any exception from that reaches the
                // caller of the setter.
                if (File.Exists(value))
                {
                    this.mCbzFileName = value;
                    mCbzFile = new CbzFileSytaren(mCbzFileName);
                }
            }
        }

        #endregion

        #region Firmware loading

        /// <summary>
        /// Blocks the calling thread for the whole load, including serial waits that can each last
        /// seconds; success ends with a Finished status and OnFirmwareDownloadStop, which no
        /// failure path calls.
        /// </summary>
        public override void LoadFirmware(Object stateInfo)
        {
            try
            {
                // First check if we got a cbz file.
                if (mCbzFile == null)
                {
                    OnFirmwareDownloadStatus(StatusMode.FAILED,
                        "No cbz file set.");
                    this.exitFirmwareLoading();
                    return;
                }

                // Try to open comport
                mSsp = new SmartSerialPort(SerialSettings);
                mSsp.ReadTimeout = 1000;
                try
                {
                    // Open can throw when the port is missing or busy; that case is reported here
                    // rather than by the outer catch so the message names the port.
                    mSsp.Open();
                }
                catch(Exception)
                {
                    OnFirmwareDownloadStatus(StatusMode.FAILED,
                        "Could not open comport " + mSsp.PortName);
                    this.exitFirmwareLoading();
                    return;
                }

                // Start the process
                OnSynchronizing();

                // Clear DTR due to some modules go in resetmode it seems, but not all
                this.mSsp.DtrEnable = false;

                // Example: a bootloader of 8000 bytes, factory settings of 2000 and an application
                // of 200000 give 210000 in production mode and 200000 in the other modes.
                int numChars;
                // Progress counts the files that are sent: production mode also writes bootloader
                // and factory settings, the other modes only the application.
                if (this.LoadMode == LoadingMode.PRODUCTION)
                    numChars = mCbzFile.BootloaderFileSize +
                        mCbzFile.FactorySettingsFileSize + mCbzFile.ApplicationFileSize;
                else
                {
                    numChars = mCbzFile.ApplicationFileSize;
                }

                // Create bootloader class
                Bootloader bootloader = new Bootloader(mSsp);

                // Production mode runs at the production serial settings: sync, unprotect, sync
                // again, erase and write the bootloader and factory settings regions, protect
                // them, sync again, write the force-boot word and jump to startAddress, after
                // which the shared bootloader steps below take over.
                if (LoadMode == LoadingMode.PRODUCTION)
                {
                    // The port name is carried over, into a copy, because the production settings
                    // hold a default port name.
                    SerialSettings ss = new SerialSettings(FirmwareLoaderSytaren.SerialSettingsProductionMode);
                    ss.Comport = this.mSsp.PortName;

                    // Close port - open in production mode
                    this.mSsp.Close();
                    // Reopening with the new settings switches this same mSsp object, so the later
                    // calls in this branch run at even parity.
                    this.mSsp.Open(ss);

                    // Try to sync
                    if (!stm32BootInit())
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            mSyncFailed);
                        this.exitFirmwareLoading();
                        return;
                    }

                    // Clear DTR
                    this.mSsp.DtrEnable = false;

                    // Unprotect
                    this.mCommand.Unprotect(mSsp);

                    // Re-Sync
                    if (!this.stm32BootInit())
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            mSyncFailed);
                        this.exitFirmwareLoading();
                        return;
                    }

                    // Progress starts only after the second sync; its total covers the bootloader
                    // and factory settings written by writeBufferedStreamProductionMode and the
                    // application sent later by XModem.
                    OnFirmwareDownloadStart(numChars);

                    // A missing bootloader entry skips both erasing and writing that region.
                    if (mCbzFile.Bootloader != null)
                    {
                        // 0x4000 is 16384 bytes, the gap from BootloaderAddress to
                        // FactorySettingsAddress; a 16385-byte bootloader fails here before any
                        // page is erased.
                        if (mCbzFile.BootloaderFileSize > 0x4000)
                        {
                            OnFirmwareDownloadStatus(StatusMode.FAILED,
                                "Bootloader too large. Won't load.");
                            this.exitFirmwareLoading();
                            return;
                        }

                        OnFirmwareDownloadStatus(StatusMode.INFO,
                            "Erasing bootloader sectors...");
                        for(int i = 0; i < this.mBootloaderPages.Length; i++)
                        {
                            // Each Erase call receives a one-element array, so pages 0 to 7 go out
                            // as eight separate commands.
                            Byte[] pages = new Byte[1];
                            pages[0] = this.mBootloaderPages[i];
                            this.mCommand.Erase(mSsp,pages);
                        }

                        OnFirmwareDownloadStatus(StatusMode.INFO,
                            "Sending bootloader...");
                        // Progress for these bytes is reported chunk by chunk inside
                        // writeBufferedStreamProductionMode, starting at BootloaderAddress.
                        this.writeBufferedStreamProductionMode(
                            mCbzFile.Bootloader, BootloaderAddress);
                    }
                   
                    if (mCbzFile.FactorySettings != null)
                    {
                        // Same 0x4000 limit, here the gap from FactorySettingsAddress to
                        // ApplicationAddress.
                        if (mCbzFile.FactorySettingsFileSize > 0x4000)
                        {
                            OnFirmwareDownloadStatus(StatusMode.FAILED,
                                "Factory settings too large. Won't load.");
                            this.exitFirmwareLoading();
                            return;
                        }

                        OnFirmwareDownloadStatus(StatusMode.INFO,
                            "Erasing factory settings sectors...");
                        for (int i = 0;
                            i < this.mFactorySettingsPages.Length;
                            i++)
                        {
                            Byte[] pages = new Byte[1];
                            pages[0] = this.mFactorySettingsPages[i];
                            this.mCommand.Erase(this.mSsp,pages);
                        }

                        OnFirmwareDownloadStatus(
                            StatusMode.INFO,
                            "Sending factory settings...");
                        this.writeBufferedStreamProductionMode(
                            mCbzFile.FactorySettings, FactorySettingsAddress);
                    }

                    OnFirmwareDownloadStatus(StatusMode.INFO,
                        "Write protecting bootloader and factory settings...");

                    // Protects the banks listed in mWriteProtectedBanks, 0 to 7; as after
                    // Unprotect, the chip is synced again before the next command.
                    this.mCommand.Protect(this.mSsp, this.mWriteProtectedBanks);
                    if (!this.stm32BootInit())
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            mSyncFailed);
                        this.exitFirmwareLoading();
                        return;
                    }

                    // Read the force boot address from the module
                    byte[] buf = new Byte[4];
                    // ReadMemory assigns buf through its out parameter, so the array allocated
                    // above is replaced by the one it hands back.
                    this.mCommand.ReadMemory(this.mSsp, this.forceBootAddress,
                        4, out buf);
                    // Little-endian assembly: bytes 0x00, 0x10, 0x00, 0x08 give 0x08001000, which
                    // becomes the address the magic is written to.
                    UInt32 forceBootAdr = (UInt32) buf[0] |
                        (UInt32) buf[1] << 8 |
                        (UInt32) buf[2] << 16 |
                        (UInt32) buf[3] << 24;

                    // Write forceboot magic
                    this.mCommand.WriteMemory(this.mSsp, forceBootAdr,
                        forceBootMagic);

                    OnFirmwareDownloadStatus(StatusMode.INFO,
                        "Booting bootloader...");
                    // Go
                    this.mCommand.Go(this.mSsp, this.startAddress);
                    // The port is closed 20 ms after Go is sent, then reopened below at the
                    // bootloader's 57600 baud.
                    System.Threading.Thread.Sleep(20);
                }
                else if (LoadMode == LoadingMode.NORMAL)
                {
                    // WriteLine below then ends the AT command with CR LF.
                    mSsp.NewLine = "\r\n";

                    // This is the only check in the normal branch; the AT*AMDBL=1 line that
                    // follows gets no reply check, and success is judged later by
                    // Bootloader.Enter.
                    if (!enterAtMode())
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            "Could not enter AT-mode.");
                        this.exitFirmwareLoading();
                        return;
                    }

                    // 20 ms pauses surround the command line; the port is closed right after the
                    // second one.
                    System.Threading.Thread.Sleep(20);
                    this.mSsp.WriteLine("AT*AMDBL=1");
                    System.Threading.Thread.Sleep(20);
                }

                // Close port - open in bootloader mode
                this.mSsp.Close();
                // The bootloader settings carry "COM1", so a copy of them takes this load's port
                // name; the loader's own SerialSettings stay for the next load.
                string comport = this.SerialSettings.Comport;
                SerialSettings bootloaderSettings = new SerialSettings(Bootloader.SerialSettingsBootloader);
                bootloaderSettings.Comport = comport;
                // Every mode reaches this point: production after Go, normal after the AT command,
                // and rescue, which neither branch handles, straight after opening the port.
                this.mSsp.Open(bootloaderSettings);
                this.mSsp.DefaultWaitTime = new TimeSpan(0, 0, 10);

                // Enter bootloader
                if (!bootloader.Enter())
                {
                    // Enter resends the help command for up to 10 s until "OWS>" is seen, then
                    // sends two empty lines and succeeds only if the prompt answers the second, so
                    // a reply to the first alone is not enough.
                    OnFirmwareDownloadStatus(StatusMode.FAILED,
                        "Could not access bootloader.");
                    this.exitFirmwareLoading();
                    return;
                }

                // Erase flash memory if option is set
                if (this.EraseFlashMemory)
                {
                    OnFirmwareDownloadStatus(StatusMode.INFO,
                        "Erasing internal flash memory...");

                    // The erase is written as a raw line ending in a carriage return; the first
                    // one sends e 08008000 0x77FFF, a space and a carriage return.
                    this.mSsp.Write(String.Format("e {0} 0x77FFF \r",
                        ApplicationAddress.ToString("X8")));
                    // Waits up to 10 s for OK; without it the load stops before the external flash
                    // is touched.
                    bool okFound = mSsp.WaitForString("OK",
                        new TimeSpan(0, 0, 10), false);
                    if (!okFound)
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            "Failed to erase internal flash memory. Stopping...");
                        this.exitFirmwareLoading();
                        return;
                    }

                    OnFirmwareDownloadStatus(StatusMode.INFO,
                        "Erasing external flash memory...");
                    // Same form for external flash: e 80000000 0x7FFFF, then a space and a
                    // carriage return.
                    this.mSsp.Write(String.Format("e {0} 0x7FFFF \r",
                        ExternalFlashAddress.ToString("X8")));
                    okFound = mSsp.WaitForString("OK",
                        new TimeSpan(0, 0, 10), false);

                    if (!okFound)
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            "Failed to erase external flash memory. Stopping...");
                        this.exitFirmwareLoading();
                        return;
                    }
                }

                // Change baudrate if option is set
                if ((MaximizeLoadSpeed) && (!bootloader.SetBaudrate(mSsp.GetMaxBaudRate())))
                {
                    // Short-circuit: with MaximizeLoadSpeed off, SetBaudrate is never called and
                    // this check passes; when on, SetBaudrate reopens the port at the new rate
                    // even if no OK came, and only then reports false.
                    OnFirmwareDownloadStatus(StatusMode.FAILED,
                        "Could not change baudrate. Try turning off baudrate change.");
                    this.exitFirmwareLoading();
                    return;
                }

                // Enter bootloader again
                if (!bootloader.Enter())
                {
                    // Enter runs again whether or not the baud rate changed, so the prompt is
                    // confirmed, after any erase, at the rate the XModem transfer will use.
                    OnFirmwareDownloadStatus(StatusMode.FAILED,
                        "Could not access bootloader after baudrate change.");
                    this.exitFirmwareLoading();
                    return;
                }

                // Write application to flash
                mSsp.XModemSendEvent += mSsp_XModemSendEvent;

                // Production already called OnFirmwareDownloadStart with its larger total, so only
                // rescue and normal start progress here, with numChars equal to the application
                // size.
                if ((LoadMode == LoadingMode.RESCUE) ||
                    (LoadMode == LoadingMode.NORMAL))
                    OnFirmwareDownloadStart(numChars);

                // With no application in the archive nothing is sent, yet the module is still told
                // to boot at ApplicationAddress.
                if (mCbzFile.Application != null)
                {
                    OnFirmwareDownloadStatus(StatusMode.INFO,
                        "Sending application...");
                    // A load before this one left the stream at its end.
                    mCbzFile.Application.Seek(0, SeekOrigin.Begin);
                    // WriteToMemory sends x 8008000 (ToString("X") has no leading zero), waits for
                    // the echo and the receiver's C, then streams the application; progress
                    // arrives through mSsp_XModemSendEvent.
                    if (!bootloader.WriteToMemory(
                        mCbzFile.Application, ApplicationAddress))
                    {
                        OnFirmwareDownloadStatus(StatusMode.FAILED,
                            "Could not send file to target.");
                        this.exitFirmwareLoading();
                        return;
                    }
                }

                mSsp.XModemSendEvent -= mSsp_XModemSendEvent;

                // Before powercycle, boot main application
                bootloader.Boot(FirmwareLoaderSytaren.ApplicationAddress);

                // Close port
                this.mSsp.Close();

                // Finished is reported only after the boot command has been written and the port
                // closed.
                OnFirmwareDownloadStatus(StatusMode.INFO, "Finished.");
                OnFirmwareDownloadStop();
            }
            catch (Exception)
            {
                // Any exception not caught earlier in the sequence ends the load here with this
                // status.
                OnFirmwareDownloadStatus(StatusMode.FAILED,
                    "An unexplained exception occurred. Power cycle module - don't reset.");
                this.exitFirmwareLoading();                
            }
        }

        /// <summary>
        /// Relays the sentBytes value of each XModem progress event to OnFirmwareDownloading
        /// unchanged.
        /// </summary>
        private void mSsp_XModemSendEvent(object sender, XModemSendEventArgs args)
        {
            OnFirmwareDownloading(args.sentBytes);
        }

        /// <summary>
        /// Writes a whole stream in 252-byte chunks, from its start, and advances the address by
        /// what was read. E.g. 600 bytes go as 252 at address, 252 at address+252 and 96 at
        /// address+504. Returns true in every case.
        /// </summary>
        private bool writeBufferedStreamProductionMode(BufferedStream buf,
                UInt32 address)
        {
            byte[] bytes = new byte[252];
            int numOfBytes = 0;

            // Rewinding makes each call send the whole stream even if an earlier load left the
            // position at the end.
            buf.Seek(0, SeekOrigin.Begin);

            int bytesRead = buf.Read(bytes, 0, bytes.Length);
            while(bytesRead != 0)
            {
                numOfBytes += bytesRead;
                // A full buffer is sent as it is.
                if (bytesRead == 252)
                {
                    this.mCommand.WriteMemory(mSsp, address, bytes);
                }
                else
                {
                    // A short final read is copied into an exact-size array, because the bytes
                    // beyond bytesRead still hold the previous chunk; for 600 bytes the last call
                    // gets 96 bytes rather than 252 with 156 stale ones.
                    Byte[] last = new Byte[bytesRead];
                    Array.Copy(bytes, last, bytesRead);
                    this.mCommand.WriteMemory(mSsp, address, last);
                }
                // Advancing by bytesRead places each chunk directly after the previous one.
                address += (UInt32)bytesRead;
              
                // updating progress bar
                this.OnFirmwareDownloading(bytesRead);

                bytesRead = buf.Read(bytes, 0, bytes.Length);
            }

            return true;
        }

        /*
         * Start stm32
         */
        private bool stm32BootInit()
        {
            // Wait until stm32 has replied or timeout
            // Three phases (start byte, Get, GetId), each retried every 10 ms for up to 10 s. A
            // silent chip fails after about 10 s, and a full sync can take up to 30 s. The first
            // failing phase returns false.
            DateTime stopTime = DateTime.Now.AddSeconds(10);
            bool success = false;
            while(DateTime.Now < stopTime && !success)
            {
                success = this.mCommand.StartByte(this.mSsp);
                Thread.Sleep(10);
            }

            if (!success)
                return false;

            // Get command
            success = false;
            stopTime = DateTime.Now.AddSeconds(10);
            while(DateTime.Now < stopTime && !success)
            {
                Byte numBytes;
                // The count in numBytes is discarded; only whether Get succeeded matters.
                success = this.mCommand.Get(this.mSsp, out numBytes);
                Thread.Sleep(10);
            }

            if (!success)
                return false;

            // Get ID
            success = false;
            stopTime = DateTime.Now.AddSeconds(10);
            while(DateTime.Now < stopTime && !success)
            {
                Byte[] data;
                // The returned ID bytes are discarded as well.
                success = this.mCommand.GetId(this.mSsp, out data);
                Thread.Sleep(10);
            }

            if (!success)
                return false;

            return true;
        }

        #endregion

        #region Others
        #endregion
    }

    /// <summary>
    /// Reads a cbz archive into memory: the manifest names up to six files, each extracted to its
    /// own buffered stream, and the size properties report their lengths. The static CreateCBZFile
    /// writes such an archive.
    /// </summary>
    public class CbzFileSytaren : CbzFile
    {
        /// <summary>
        /// Built in the constructor from GetManifest(filename).ManifestFile and returned by the
        /// Manifest override.
        /// </summary>
        private ManifestSytaren mManifest;

        #region Attributes

        /// <summary>
        /// Each stream stays null when its manifest entry is empty; otherwise it wraps an in-memory
        /// copy positioned at its start.
        /// </summary>
        public BufferedStream Bootloader;
        public BufferedStream Application;
        public BufferedStream Tadm;
        public BufferedStream Taim;
        public BufferedStream InstructionSet;
        public BufferedStream FactorySettings;

        public override Manifest Manifest
        {
            get
            {
                return mManifest;
            }
        }

        /// <summary>
        /// Adds all six sizes, absent streams counting 0; a 10000-byte bootloader and a 200000-byte
        /// application with nothing else give 210000.
        /// </summary>
        public int TotalFileSize
        {
            get
            {
                int totalFileSize = 0;
                totalFileSize += this.BootloaderFileSize;
                totalFileSize += this.ApplicationFileSize;
                totalFileSize += this.TadmFileSize;
                totalFileSize += this.TaimFileSize;
                totalFileSize += this.InstructionSetFileSize;
                totalFileSize += this.FactorySettingsFileSize;
                return totalFileSize;
            }
        }

        /// <summary>
        /// Like the other five size properties, returns 0 for a null stream and otherwise the
        /// stream's Length cast to int.
        /// </summary>
        public int BootloaderFileSize
        {
            get
            {
                return (int) (Bootloader == null ?
                    0 : Bootloader.Length);
            }
        }
        public int ApplicationFileSize
        {
            get
            {
                return (int) (Application == null ? 
                    0 : Application.Length);
            }
        }
        public int TadmFileSize
        {
            get
            {
                return (int) (Tadm == null ? 
                    0 : Tadm.Length);
            }
        }
        public int TaimFileSize
        {
            get
            {
                return (int) (Taim == null ? 
                    0 : Taim.Length);
            }
        }
        public int InstructionSetFileSize
        {
            get
            {
                return (int) (InstructionSet == null ? 
                    0 : InstructionSet.Length);
            }
        }
        public int FactorySettingsFileSize
        {
            get
            {
                return (int) (FactorySettings == null ?
                    0 : FactorySettings.Length);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Every non-empty manifest entry is decompressed into memory here, so later reads need no
        /// open archive.
        /// </summary>
        public CbzFileSytaren(string filename) : base(filename)
        {
            // Use separate manifest reader
            mManifest = new ManifestSytaren(GetManifest(filename).ManifestFile);
            using (ionic.utils.zip.ZipFile zf = ionic.utils.zip.ZipFile.Read(mFilename))
            {
                // Size of streams to read for our Buffer streams, obviously inefficient code, need all file in memory since
                // stream are not seekable somehow and we need to know size...
                int sizeOfStreams = 1024000;
                // An empty entry name leaves Bootloader null, which BootloaderFileSize turns into
                // 0 and LoadFirmware treats as nothing to send.
                if (mManifest.BootloaderFile != "")
                {
                    MemoryStream mbootfile = new MemoryStream(sizeOfStreams);
                    zf.Extract(mManifest.BootloaderFile, mbootfile);
                    // Extract leaves the position at the end of what it wrote; rewinding lets
                    // readers start at byte 0.
                    mbootfile.Seek(0, SeekOrigin.Begin);
                    Bootloader = new BufferedStream(mbootfile);
                }

                if (mManifest.ApplicationFile != "")
                {
                    MemoryStream mapplicationfile = new MemoryStream(sizeOfStreams);
                    zf.Extract(mManifest.ApplicationFile, mapplicationfile);
                    mapplicationfile.Seek(0, SeekOrigin.Begin);
                    Application = new BufferedStream(mapplicationfile);

                }

                // Tadm, Taim and InstructionSet are loaded the same way; LoadFirmware does not
                // send them, but TotalFileSize counts them.
                if (mManifest.Tadm != "")
                {
                    MemoryStream mtadmfile = new MemoryStream(sizeOfStreams);
                    zf.Extract(mManifest.Tadm, mtadmfile);
                    mtadmfile.Seek(0, SeekOrigin.Begin);
                    Tadm = new BufferedStream(mtadmfile);
                }

                if (mManifest.Taim != "")
                {
                    MemoryStream mtaimfile = new MemoryStream(sizeOfStreams);
                    zf.Extract(mManifest.Taim, mtaimfile);
                    mtaimfile.Seek(0, SeekOrigin.Begin);
                    Taim = new BufferedStream(mtaimfile);
                }

                if (mManifest.InstructionSet != "")
                {
                    MemoryStream minstructionSetfile = new MemoryStream(sizeOfStreams);
                    zf.Extract(mManifest.InstructionSet, minstructionSetfile);
                    minstructionSetfile.Seek(0, SeekOrigin.Begin);
                    InstructionSet = new BufferedStream(minstructionSetfile);
                }

                if (mManifest.FactorySettings != "")
                {
                    MemoryStream mfactorySettingsfile = new MemoryStream(sizeOfStreams);
                    zf.Extract(mManifest.FactorySettings, mfactorySettingsfile);
                    mfactorySettingsfile.Seek(0, SeekOrigin.Begin);
                    FactorySettings = new BufferedStream(mfactorySettingsfile);
                }

                zf.Dispose();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Create CBZ-file from the supplied files.
        /// </summary>        
        public static bool CreateCBZFile(String filename, string bootloaderFile, string applicationFile,
            string tadm, string taim, string instructionSet, string factorySettings, string version)
        {
            // Delete existing File
            try
            {
                // If the old file cannot be deleted, for example because it is open, the method
                // returns false before anything is created.
                if (File.Exists(filename))
                    File.Delete(filename);
            }
            catch (Exception)
            {
                return false;
            }

            // Create temp directory.
            Guid id = Guid.NewGuid();
            // A relative name, the GUID string plus a separator, so the folder is made under the
            // current directory.
            string strtempdirname = id + Path.DirectorySeparatorChar.ToString();
            Directory.CreateDirectory(strtempdirname);

            // Create zip object
            string zipname = Path.GetFileName(filename);

            // zipname is only the file name; the File.Copy after Save reads it relative to the
            // current directory, which by then is the temp folder.
            using (ZipFile zf = new ZipFile(zipname))
            {
                // Create manifest file
                ManifestSytaren manifest = new ManifestSytaren();
                // Maps each manifest tag to a source path, later rewritten to the bare file name
                // inside the temp folder, or to null when the source is missing.
                Dictionary<String, String> FileTagMapping = new Dictionary<String, String>();

                // Setup headers
                manifest[VelveNix.Manifest.TagModule] = VelveNix.Manifest.OWS451Name;
                manifest[VelveNix.Manifest.TagVersion] = version;
                FileTagMapping.Add(ManifestSytaren.TagBootloader, bootloaderFile);
                FileTagMapping.Add(ManifestSytaren.TagApplication, applicationFile);
                FileTagMapping.Add(ManifestSytaren.TagTadm, tadm);
                FileTagMapping.Add(ManifestSytaren.TagTaim, taim);
                FileTagMapping.Add(ManifestSytaren.TagInstructionSet, instructionSet);
                FileTagMapping.Add(ManifestSytaren.TagFactorySettings, factorySettings);

                // Copy Binary files to temp dir and add filenames to manifest.
                String[] keys = new String[FileTagMapping.Count];
                FileTagMapping.Keys.CopyTo(keys, 0);
                foreach (string key in keys)
                {
                    string mappedFile = FileTagMapping[key];
                    if ((mappedFile != null) && File.Exists(mappedFile))
                    {
                        string basemappedFile = Path.GetFileName(mappedFile);
                        // Overwrite is allowed, so two sources with the same file name leave one
                        // copy, one overwriting the other, while both tags name it.
                        File.Copy(mappedFile, strtempdirname + basemappedFile, true);
                        FileTagMapping[key] = basemappedFile;
                    }
                    else
                    {
                        // A null or missing path becomes null, which keeps that tag out of both
                        // the manifest and the zip.
                        FileTagMapping[key] = null;
                    }
                }

                foreach (String tag in FileTagMapping.Keys)
                {
                    String file = FileTagMapping[tag];
                    if (file != null)
                    {
                        manifest[tag] = file;
                        // The same bare name goes into the manifest and to AddFile.
                        zf.AddFile(file);
                    }
                }

                // Save Manifest File. 
                using (StreamWriter sw = File.CreateText(strtempdirname + CbzFile.FilesFile))
                {
                    // The manifest text is written into the temp folder under the name
                    // CbzFile.FilesFile, then added to the archive by that bare name.
                    sw.WriteLine(manifest.ToString());
                    sw.Close();
                }
                zf.AddFile(CbzFile.FilesFile);

                // Create the zip (cbz) file.
                String currentdir = Directory.GetCurrentDirectory();
                // This changes the process-wide current directory until it is restored below,
                // whether or not saving and copying succeed.
                Directory.SetCurrentDirectory(strtempdirname);
                try
                {
                    zf.Save();
                    // Path.Combine returns filename unchanged when it is absolute; a relative one
                    // such as out/fw.cbz lands under the original current directory. File.Copy
                    // does not overwrite, so it relies on the target having been deleted at the
                    // start.
                    File.Copy(zipname, Path.Combine(currentdir, filename));
                }
                finally
                {
                    // Cleanup: set current dir., and remove temp. dir.
                    Directory.SetCurrentDirectory(currentdir);
                    // The temp folder, with the copied inputs, the manifest and the saved zip, is
                    // removed recursively even when Save or Copy throws.
                    Directory.Delete(strtempdirname, true);
                }

                // Reached only when nothing threw; an exception from Save or File.Copy escapes to
                // the caller after the finally block has run.
                return true;
            }
        }

        #endregion
    }

}
