/*
 * Extends the framework serial port with a receive mode, blocking waits on incoming data, and an
 * XModem-CRC sender. The mode decides which handler is attached to DataReceived: text mode appends
 * incoming characters to a buffer that WaitForString searches and consumes, and data mode only
 * counts bytes for WaitForBytes. Handlers and waiters meet on one monitor, where handlers append
 * or count and then pulse, and waiters check again under the lock and wait out the rest of their
 * timeout. XModemSend turns text mode off and reads the receiver's replies directly with ReadByte.
 */
namespace SerialLib {

using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO.Ports;
using System.Collections;
using System.ComponentModel;

public class SmartSerialPort : SerialPort {

	public delegate void XModemSendEventHandler(object sender, XModemSendEventArgs args);
	/// <summary>
	/// XModem control bytes: ACK accepts a block, NAK asks for it again, and EOT ends the transfer.
	/// </summary>
	private const int XMODEM_ACK = 0x06;
	private const int XMODEM_NAK = 0x15;
	private const int XMODEM_EOT = 0x04;

	public event XModemSendEventHandler XModemSendEvent;
	protected virtual void OnXModemSend(XModemSendEventArgs args) {
		if (XModemSendEvent != null) {
			XModemSendEvent(this, args);
		}
	}

	/// <summary>
	/// Setting Mode runs switchMode, which moves the DataReceived subscription before storing the
	/// new mode.
	/// </summary>
	public Mode Mode { get { return mode; } set { switchMode(value); } }

	public TimeSpan DefaultWaitTime = new TimeSpan(0, 0, 30);
	/// <summary>
	/// The lock object is static, so the waits and handlers of every instance share one monitor.
	/// </summary>
	private static readonly object lockobj = new object();
	/// <summary>
	/// Text received in text mode stays here until a WaitForString match removes everything up to
	/// and including the match; 2 MB is only the starting capacity.
	/// </summary>
	private StringBuilder received = new StringBuilder(2 * 1024 * 1024); //2 MB 
	private Mode mode = Mode.NO_MODE;

	public SmartSerialPort() : base()
	{
	}

	public SmartSerialPort( IContainer container ) : base( container )
	{
	}

	public SmartSerialPort( string comport ) : base( comport )
	{
	}

	public SmartSerialPort (string comport, int baudrate) : base(comport, baudrate)
	{
	}

	public SmartSerialPort(string comport, int baudrate, Parity parity) : base(comport, baudrate, parity)
	{
	}

	public SmartSerialPort(string comport, int baudrate, Parity parity, int databits) : base(comport, baudrate, parity, databits)
	{
	}

	public SmartSerialPort(string comport, int baudrate, Parity parity, int databits, StopBits stopbits) : base(comport, baudrate, parity, databits, stopbits)
	{
	}

	/// <summary>
	/// The base constructor takes no handshake, so it is set afterwards.
	/// </summary>
	public SmartSerialPort(SerialSettings s) : base(s.Comport, s.Baudrate, s.Parity, s.Databits, s.Stopbits)
	{
		base.Handshake = s.Handshake;
	}

	/// <summary>
	/// Detaches the handler of the current mode and attaches the handler of the new one, so no more
	/// than one handler is subscribed at a time, and a switch to the same mode changes nothing.
	/// Removal with a newly made delegate works because delegates for the same method and instance
	/// compare equal.
	/// </summary>
	private Mode switchMode(Mode newMode) {
		switch (mode) {
			case Mode.NO_MODE:
				switch (newMode) {
					case Mode.NO_MODE:
						break;
					case Mode.DATA_MODE:
						base.DataReceived += new SerialDataReceivedEventHandler(ByteReceivedHandler);
						break;
					case Mode.TEXT_MODE:
						base.DataReceived += new SerialDataReceivedEventHandler(TextReceivedHandler);
						break;
				}
				break;
			case Mode.DATA_MODE:
				switch (newMode) {
					case Mode.NO_MODE:
						base.DataReceived -= new SerialDataReceivedEventHandler(ByteReceivedHandler);
						break;
					case Mode.TEXT_MODE:
						base.DataReceived -= new SerialDataReceivedEventHandler(ByteReceivedHandler);
						base.DataReceived += new SerialDataReceivedEventHandler(TextReceivedHandler);
						break;
				}
				break;
			case Mode.TEXT_MODE:
				switch (newMode) {
					case Mode.NO_MODE:
						base.DataReceived -= new SerialDataReceivedEventHandler(TextReceivedHandler);
						break;
					case Mode.DATA_MODE:
						base.DataReceived -= new SerialDataReceivedEventHandler(TextReceivedHandler);
						base.DataReceived += new SerialDataReceivedEventHandler(ByteReceivedHandler);
						break;
					case Mode.TEXT_MODE:
						break;
				}
			    break;
		    default:
				break;

		}
		mode = newMode;
		return newMode;
	}

	public void TextMode(bool on) {
		if (on) switchMode(Mode.TEXT_MODE);
		else switchMode(Mode.NO_MODE);
	}

	public void CountDataMode(bool on) {
		if (on) switchMode(Mode.DATA_MODE);
		else switchMode(Mode.NO_MODE);
	}

	/// <summary>
	/// Clearing both buffers drops whatever arrived before opening, so the waits see only new data;
	/// DTR is raised here but not by Open(SerialSettings).
	/// </summary>
	public new void Open() {
		base.Open();
		DiscardInBuffer();
		DiscardOutBuffer();
		DiscardNull = false;
		DtrEnable = true;
	}

	public void Open(SerialSettings s) {
		this.PortName = s.Comport;
		this.BaudRate = s.Baudrate;
		this.DataBits = s.Databits;
		this.Parity = s.Parity;
		this.StopBits = s.Stopbits;
		this.Handshake = s.Handshake;
		base.Open();
		DiscardInBuffer();
		DiscardOutBuffer();
		DiscardNull = false;
	}

	//Closes the port
	public new void Close() {
		// Going back to no mode detaches the handler, so the next Open starts without one;
		// GetMaxBaudRate saves the mode before calling this and restores it.
		this.Mode = Mode.NO_MODE;
		base.Close();
	}

	/// <summary>
	/// Tries rates from fastest to slowest, and the first one the port accepts wins; this only
	/// tests whether the driver takes the rate, not whether the module answers at it. Falls back to
	/// 57600, and reopens at the old rate, in the old receive mode, only if the port was open on
	/// entry.
	/// </summary>
	public int GetMaxBaudRate() {
		int[] bauds = {460800,230400, 115200, 57600};
		int oldrate = 0;
		// Saved before Close, because Close resets Mode to NO_MODE.
		Mode oldmode = this.Mode;
		int retrate = 57600; //Default to 57600 baud
		if (this.IsOpen) {
			oldrate = this.BaudRate;
		}
		this.Close();
		foreach (int i in bauds) {
			bool worked = true;
			try {
				this.BaudRate = i;
				this.Open();
			} catch (Exception) {
				worked = false;
			}
			if (worked) {
				this.Close();
				retrate = i;
				break;
			}
		}
		// oldrate stays 0 when the port was closed on entry, so in that case the port is left
		// closed.
		if (oldrate > 0) {
			this.BaudRate = oldrate;
			this.Open();
			this.Mode = oldmode;
		}
		return retrate;
	}

	public bool WaitForString(string str) {
		string stringmatch;
		return WaitForString(str, DefaultWaitTime, false, out stringmatch);
	}

	public bool WaitForString(string str, bool regexp) {
		string stringmatch;
		return WaitForString(str, DefaultWaitTime, regexp, out stringmatch);
	}

	public bool WaitForString(string str, TimeSpan timeout, bool regexp) {
		string stringmatch;
		return WaitForString(str, timeout, regexp, out stringmatch);
	}

	public bool WaitForString(string str, TimeSpan timeout, bool regexp, out string stringmatch) {
		return WaitForString(str, timeout, regexp, RegexOptions.None , out stringmatch); 
	}

	/// <summary>
	/// Searches the whole received text on each pass, and a match removes itself and everything
	/// before it, so the next call starts after it. Example: with "abcOKdef" received, waiting for
	/// "ok" matches at index 3 without regard to case, leaves "def" and gives "OK". A plain string
	/// is escaped, so a character such as '.' matches only itself.
	/// </summary>
	public bool WaitForString(string str, TimeSpan timeout, bool regexp, RegexOptions opt, out string stringmatch) {
		bool foundString = false;
		DateTime start = DateTime.Now;
		DateTime end = start.Add(timeout);

		stringmatch = null;
		
		Regex searcher;
		if (regexp)
		{
			searcher = new Regex(str, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | opt);
		} 
		else 
		{
			searcher = new Regex(Regex.Escape(str),  RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | opt);
		}
		

		lock (lockobj) {
			// The 100 ms margin lets the loop test the buffer once more after the last wait has
			// timed out.
			while (!foundString && DateTime.Now < (end + new TimeSpan(0, 0, 0, 0, 100))) {
				Match match = searcher.Match(received.ToString());
				if (match.Success) {
					foundString = true;
					received.Remove(0, match.Index + match.Length);                    
					stringmatch = match.Value;
				} else {
					TimeSpan delta = end.Subtract(DateTime.Now);
					if (delta > TimeSpan.Zero) {
						// Releases the lock while waiting, so TextReceivedHandler can append and
						// pulse; a pulse wakes this early to search again.
						Monitor.Wait(lockobj, delta);
					}
				}
			}
		}
		return foundString;
	}
	/// <summary>
	/// Running count of bytes read in data mode; ByteReceivedHandler adds to it and WaitForBytes
	/// resets it.
	/// </summary>
	private int readBytes = 0;
	public bool WaitForBytes(int numOfBytes) {
		// Waits one minute by default, not DefaultWaitTime as WaitForString does.
		return WaitForBytes(numOfBytes, new TimeSpan(0, 1, 0));
	}

	/// <summary>
	/// Succeeds only when the running count equals numOfBytes exactly; if a read pushes it past
	/// that, the count is never equal and the wait times out. The counter is reset either way,
	/// under the lock, and at a match only the bytes matched are taken.
	/// </summary>
	public bool WaitForBytes(int numOfBytes, TimeSpan timeout) {
		DateTime start = DateTime.Now;
		DateTime end = start.Add(timeout);
		bool found = false;
		while (!found && DateTime.Now < end + new TimeSpan(0, 0, 0, 0, 100)) {
			lock (lockobj) {
				if (readBytes == numOfBytes) {
					found = true;
					readBytes = 0;
				} else {
					TimeSpan delta = end.Subtract(DateTime.Now);
					if (delta > TimeSpan.Zero) {
						Monitor.Wait(lockobj, delta);
					}
				}
			}
		}
		if (!found) {
			lock (lockobj) {
				readBytes = 0;
			}
		}
		return found;
	}

	/// <summary>
	/// Reads up to 2048 bytes for each event and keeps only their count; the local readBytes hides
	/// the field, which is reached through this. Exceptions are swallowed, so they never reach the
	/// event thread.
	/// </summary>
	private void ByteReceivedHandler(object o, SerialDataReceivedEventArgs args) {
		try {
			lock (lockobj) {
				byte[] buffer = new byte[2048];
				int readBytes = Read(buffer, 0, buffer.Length);
				this.readBytes += readBytes;
				Monitor.PulseAll(lockobj);
			}
		} catch (Exception) {
		}
	}

	/// <summary>
	/// Reads only the characters available when the event fires, appends as many as Read returned
	/// and wakes the waiters; Eof and other event types add nothing.
	/// </summary>
	private void TextReceivedHandler(object o, SerialDataReceivedEventArgs args) {
		try {
			switch (args.EventType) {
				case SerialData.Chars:
					int num = BytesToRead;
					if (num <= 0) break;
					char[] buf = new char[num];
					try {
						int num2 = Read(buf, 0, num);
						char[] charmsg = new char[num2];
						Array.Copy(buf, charmsg, num2);
						lock(lockobj) {
							received.Append(charmsg);
							Monitor.PulseAll(lockobj);
						}
					} catch (System.Exception) {
						break;
					}
					break;
				case SerialData.Eof:
					return;
				default:
					break;
			}
		} catch (Exception) {
		}
	}

	/// <summary>
	/// Sends the stream in 133-byte XModem-CRC blocks: start byte 0x01, block number, its
	/// complement, 128 data bytes, then the CRC high and low bytes. Block numbers start at 1 and
	/// wrap past 255 as a byte. The first block goes out without waiting for a start request from
	/// the receiver, and success needs the receiver to ACK the final EOT.
	/// </summary>
	public bool XModemSend(Stream inputStream) {
		byte blockNumber = 0;
		bool success = false;
		BufferedStream bs = new BufferedStream(inputStream);
		byte[] buf = new byte[133];
		TextMode(false);
		int bytesRead;
		do {
			for (int i = 0; i < 133; i++) {
				buf[i] = 0;
			}
			// Data goes at offset 3, after the three header bytes; the zeroing above pads a short
			// final block.
			bytesRead = bs.Read(buf, 3, 128);
			blockNumber++;
			buf[0] = 0x01;
			buf[1] = blockNumber;
			// For block 1 this is 0xFE, so that header reads 01 01 FE.
			buf[2] = (byte)(0xff - blockNumber);
			ushort crc = xmodemCalcrc(buf, 3, 128);
			buf[131] = (byte)((crc >> 8) & 0xff);
			buf[132] = (byte)(crc & 0xff);
			try {
				Write(buf, 0, buf.Length);
			} catch (System.Exception) {
				success = false;
				break;
			}
			try {
				byte ret;
				ret = (byte)ReadByte();
				// Extra 'C' bytes the receiver sends while asking for CRC mode are skipped before
				// the reply is read; a NAK asks for the same block again.
				while (ret == 'C' || ret == XMODEM_NAK) {
					if (ret == XMODEM_NAK) Write(buf, 0, buf.Length);
					ret = (byte)ReadByte();
				}
				if (ret == XMODEM_ACK) {
					OnXModemSend(new XModemSendEventArgs(bytesRead));
					// A block shorter than 128 bytes is the last one. With a 256-byte stream the
					// reads give 128, 128 and 0, so a third block of padding only is sent before
					// EOT.
					if (bytesRead < 128) {
						byte[] eofbuf = new byte[1];
						eofbuf[0] = XMODEM_EOT;
						Write(eofbuf, 0, 1);
						ret = (byte)ReadByte();
						if (ret == XMODEM_ACK) {
							success = true;
						} else {
							success = false;
						}
					}
				} else {
					success = false;
					break;
				}
			} catch (System.TimeoutException) {
				success = false;
				break;
			}
		} while (bytesRead == 128);
		// Raised once more after the loop with the last read's count, whether or not the transfer
		// succeeded.
		OnXModemSend(new XModemSendEventArgs(bytesRead));
		// The caller's stream stays open, so that it can be sent again.
		bs.Flush();
		return success;
	}

	/// <summary>
	/// CRC-16 with polynomial 0x1021 and initial value 0, as XModem-CRC uses: each byte is XORed
	/// into the high byte, then eight shifts each XOR in the polynomial when the top bit falls out.
	/// </summary>
	private ushort xmodemCalcrc(byte[] buffer, int offset, int count)
	{
		ushort crcin = 0x0;
		for (int t = offset; t < count + offset; t++)
		{
			crcin = (ushort)(crcin ^ (buffer[t] << 8));
			for (ushort j = 0; j < 8; j++)
			{
				if ((crcin & 0x8000) > 0) crcin = (ushort)(crcin << 1 ^ 0x1021);
				else crcin = (ushort)(crcin << 1);

			}
		}
		return (ushort)(crcin & 0xffff);
	}

	/// <summary>
	/// Sorts the framework's port names with ComPortComparer, so numbered ports come out in numeric
	/// order, such as COM3 before COM12.
	/// </summary>
	public static string[] GetPortNames() {
		ArrayList a = new ArrayList();
		foreach (string s in SerialPort.GetPortNames()) a.Add(s);
		a.Sort(new ComPortComparer());
		return (string[])a.ToArray(typeof(string));
	}
}
}
