/*
 * Event data for one status report: its StatusMode and the message text.
 */
using System;

namespace VelveNix
{
    public class FirmwareDownloadStatusEventArgs : EventArgs
    {
        public string statusMsg;
        public StatusMode smode;

        public FirmwareDownloadStatusEventArgs(StatusMode smode, string statusMsg)
        {
            this.smode = smode;
            this.statusMsg = statusMsg;
        }
    }
}
