/*
 * Holds one serial port's settings as a plain serializable value. The defaults are COM1, 57600
 * baud, 8 data bits, no parity, one stop bit and RTS handshaking, and SmartSerialPort opens a port
 * from these fields.
 */
using System;
using System.IO.Ports;

namespace SerialLib {
public enum Mode { NO_MODE, DATA_MODE, TEXT_MODE };
[Serializable()]
public class SerialSettings {
	
	public string Comport = "COM1";
	public int Baudrate = 57600;
	public Parity Parity = Parity.None;
	public StopBits Stopbits = StopBits.One;
	public int Databits = 8;
	public Handshake Handshake = Handshake.RequestToSend;
    
	public SerialSettings() {
	}
            
	public SerialSettings(string comport)
	{
		this.Comport = comport;
	}

	/// <summary>
	/// Copies every field, so changing the copy leaves the source unchanged.
	/// </summary>
	public SerialSettings(SerialSettings s) {
		this.Comport = s.Comport;
		this.Baudrate = s.Baudrate;
		this.Parity = s.Parity;
		this.Stopbits = s.Stopbits;
		this.Databits = s.Databits;
		this.Handshake = s.Handshake;
	}

	public SerialSettings(string comport, int baudrate, int databits, Parity parity, StopBits stopbits, Handshake handshake)
	{
		this.Comport = comport;
		this.Baudrate = baudrate;
		this.Parity = parity;
		this.Databits = databits;
		this.Stopbits = stopbits;
		this.Handshake = handshake;
	}
}
}
