using System;

namespace VelveNix.belnoza311
{
    /// <summary>
    /// Int containing number of bytes sent to target
    /// </summary>
    public class LpcSendingEventArgs : EventArgs
    {
        /// <summary>
        /// Set from the sender's byte count and passed straight through as a progress step.
        /// </summary>
        public int sentBytes;
        public LpcSendingEventArgs(int sendSize)
        {
            this.sentBytes = sendSize;
        }
    }
}
