/*
 * Base class for loaders that put firmware on a module over a SmartSerialPort: subclasses
 * implement LoadFirmware and report progress through the start, downloading, status, stop and
 * synchronizing events. The overloads taking plain values build the event argument objects and
 * pass them to the overloads that raise the event, which do so only when a handler is attached.
 * enterAtMode briefly switches the port to text mode for an AT handshake, and exitFirmwareLoading
 * closes the port and then raises the stop event. Both helpers use mSsp, so it must be set before
 * either is called.
 */
using System;
using SerialLib;

namespace VelveNix
{
    public abstract class FirmwareLoader
    {
        protected string mVersion;

        protected SmartSerialPort mSsp;

        public bool EraseFlashMemory;
        public bool MaximizeLoadSpeed = true;
        public SerialSettings SerialSettings;
        public LoadingMode LoadMode;

        public abstract string CbzFileName { get; set; }
        /// <summary>
        /// The single object parameter matches the WaitCallback signature, so this can be queued to
        /// the thread pool or run on a thread.
        /// </summary>
        public abstract void LoadFirmware(object stateInfo);

        #region Event implementation

        public delegate void FirmwareDownloadStartEventHandler(object sender, FirmwareDownloadStartEventArgs args);

        public event FirmwareDownloadStartEventHandler FirmwareDownloadStart;
        public event EventHandler FirmwareDownloadStop;
        public delegate void FirmwareDownloadingEventHandler(object sender, FirmwareDownloadingEventArgs args);
        public event FirmwareDownloadingEventHandler FirmwareDownloading;
        public delegate void FirmwareDownloadStatusEventHandler(object sender, FirmwareDownloadStatusEventArgs args);
        public event FirmwareDownloadStatusEventHandler FirmwareDownloadStatus;

        public event EventHandler Synchronizing;

        protected virtual void OnFirmwareDownloadStart(FirmwareDownloadStartEventArgs args)
        {
            if(FirmwareDownloadStart != null)
            {
                FirmwareDownloadStart(this, args);
            }
        }
        protected virtual void OnFirmwareDownloadStart(int fwSize)
        {
            FirmwareDownloadStartEventArgs args = new FirmwareDownloadStartEventArgs(fwSize);
            OnFirmwareDownloadStart(args);
        }

        protected virtual void OnFirmwareDownloadStop()
        {
            OnFirmwareDownloadStop(new EventArgs());
        }

        protected virtual void OnFirmwareDownloadStop(EventArgs e)
        {
            if (FirmwareDownloadStop != null)
            {
                FirmwareDownloadStop(this, e);
            }
        }

        protected virtual void OnFirmwareDownloading(FirmwareDownloadingEventArgs args)
        {
            if (FirmwareDownloading != null)
            {
                FirmwareDownloading(this, args);
            }
        }

        protected virtual void OnFirmwareDownloading(int stepSize)
        {
            FirmwareDownloadingEventArgs args = new FirmwareDownloadingEventArgs(stepSize);
            OnFirmwareDownloading(args);
        }

        protected virtual void OnFirmwareDownloadStatus(FirmwareDownloadStatusEventArgs args)
        {
            if (FirmwareDownloadStatus != null)
            {
                FirmwareDownloadStatus(this, args);
            }
        }

        protected virtual void OnFirmwareDownloadStatus(StatusMode mode, string message)
        {
            FirmwareDownloadStatusEventArgs args = new FirmwareDownloadStatusEventArgs(mode, message);
            OnFirmwareDownloadStatus(args);
        }

        protected virtual void OnSynchronizing(EventArgs e)
        {
            if (Synchronizing != null)
            {
                Synchronizing(this, e);
            }
        }

        /// <summary>
        /// Raises Synchronizing, then a status message. RESCUE and PRODUCTION each add an
        /// instruction for the user, and any other mode sends just "Synchronizing...".
        /// </summary>
        protected virtual void OnSynchronizing()
        {
            OnSynchronizing(new EventArgs());

            string syncInfo = "Synchronizing...";

            if (LoadMode == LoadingMode.RESCUE)
            {
                syncInfo += " put the module in rescue mode.";
            }
            else if (LoadMode == LoadingMode.PRODUCTION)
            {
                syncInfo += " put the module in production mode";
            }

            OnFirmwareDownloadStatus(StatusMode.INFO, syncInfo);
        }

        #endregion

        /// <summary>
        /// Exceptions from Close are swallowed so the stop event is still raised even when closing
        /// the port fails.
        /// </summary>
        protected void exitFirmwareLoading()
        {
            try
            {
                mSsp.Close();
            }
            catch (Exception)
            {
            }
            OnFirmwareDownloadStop();
        }

        /// <summary>
        /// Returns true once the module answers "OK". Any exception ends the attempts and returns
        /// false instead of propagating.
        /// </summary>
        protected bool enterAtMode()
        {
            bool loadModeEntered = false;

            Mode previousMode = mSsp.Mode;
            mSsp.Mode = Mode.TEXT_MODE;
            // This write timeout is not put back when the method returns, so it stays on the port
            // afterwards.
            mSsp.WriteTimeout = 2500;

            // Three attempts at most. Each waits 2.6 s around the "///" write and up to 2 s for
            // "OK", so a module that never answers costs about 3 × 4.6 = 13.8 s.
            int retryLevel = 3;

            try
            {
                do
                {
                    // Clearing both buffers keeps leftover bytes from an earlier attempt from
                    // matching, or hiding, the "OK" reply.
                    mSsp.DiscardInBuffer();
                    mSsp.DiscardOutBuffer();
                    System.Threading.Thread.Sleep(1300);
                    mSsp.Write("///");
                    System.Threading.Thread.Sleep(1300);
                    mSsp.WriteLine("AT\r");
                    mSsp.WriteLine("AT\r");
                    loadModeEntered = mSsp.WaitForString("OK", new TimeSpan(0, 0, 2), false);
                    retryLevel--;
                }
                while (!loadModeEntered && retryLevel > 0);
            }
            catch (Exception)
            {
                loadModeEntered = false;
            }

            // This runs after success, failure or a caught exception, so the caller's port mode is
            // always restored.
            mSsp.Mode = previousMode;
            return loadModeEntered;
        }
    }
}
