using System;

namespace SerialLib {
/// <summary>
/// Number of data bytes in the XModem block the receiver acknowledged.
/// </summary>
public class XModemSendEventArgs : EventArgs {
	public int sentBytes;

	public XModemSendEventArgs(int sentBytes) {
		this.sentBytes = sentBytes;
	}
}
}
