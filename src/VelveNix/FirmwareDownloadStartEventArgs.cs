using System;

namespace VelveNix
{
    /// <summary>
    /// Integer containging how many steps the downloading process
    /// will contain. This is used to update the progressbar.
    /// </summary>
    public class FirmwareDownloadStartEventArgs : EventArgs
    {
        /// <summary>
        /// Progress total for the whole download, roughly the byte count of all the images.
        /// </summary>
        public int fwSize;
        public FirmwareDownloadStartEventArgs(int fwSize)
        {
            this.fwSize = fwSize;
        }
    }
}
