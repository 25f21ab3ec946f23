/*
 * Event data carrying how much progress one step adds.
 */
using System;

namespace VelveNix
{
    public class FirmwareDownloadingEventArgs : EventArgs
    {
        public int stepSize;
        public FirmwareDownloadingEventArgs(int stepSize)
        {
            this.stepSize = stepSize;
        }
    }
}
