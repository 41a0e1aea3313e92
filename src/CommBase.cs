using System;
using System.IO.Ports;
using System.Text;
using System.Xml.Serialization;

namespace EnvoyWatch
{
	/// <summary>
	/// A serial port opened with a CommBaseSettings. Every port failure comes out as a
	/// CommPortException, the only exception the reader threads catch.
	/// </summary>
	public class CommBase
	{
		public enum ASCII : byte { SOH = 1, STX = 2, LF = 10, CR = 13, DC1 = 17, DC3 = 19 }

		/// <summary>
		/// The port's settings, kept in an XML file such as EnvoyWatch.xml. rxFlowX turns on
		/// XON/XOFF flow control; the serial port always uses DC1 and DC3 for it.
		/// </summary>
		[XmlRoot("CommBaseSettings")]
		public class CommBaseSettings : XmlSerializationBase
		{
			public string portName = "COM1";
			public int baudRate = 9600;
			public int dataBits = 8;
			public Parity parity = Parity.None;
			public StopBits stopBits = StopBits.One;
			public ASCII XonChar = ASCII.DC1;
			public ASCII XoffChar = ASCII.DC3;
			public bool rxFlowX = false;
			public string filename = "";

			public static CommBaseSettings LoadFromXML(string filename)
			{
				return (CommBaseSettings)Load(filename, typeof(CommBaseSettings));
			}

			public void SaveAsXML(string filename)
			{
				Save(filename);
			}
		}

		private CommBaseSettings settings;
		private SerialPort sp;

		public void InitSettings(CommBaseSettings settings)
		{
			this.settings = settings;
		}

		public bool Open()
		{
			try
			{
				sp = new SerialPort(settings.portName, settings.baudRate, settings.parity, settings.dataBits, settings.stopBits);
				if (settings.rxFlowX)
					sp.Handshake = Handshake.XOnXOff;
				sp.Open();
				return sp.IsOpen;
			}
			catch (Exception e)
			{
				throw new CommPortException(e.Message);
			}
		}

		public void Close()
		{
			sp.Close();
		}

		public int CharsWaiting()
		{
			try
			{
				return sp.BytesToRead;
			}
			catch (Exception e)
			{
				throw new CommPortException(e.Message);
			}
		}

		public byte GetChar()
		{
			try
			{
				return (byte)sp.ReadByte();
			}
			catch (Exception e)
			{
				throw new CommPortException(e.Message);
			}
		}

		public void SendBlocked(byte[] tosend)
		{
			try
			{
				sp.Write(tosend, 0, tosend.Length);
			}
			catch (Exception e)
			{
				throw new CommPortException(e.Message);
			}
		}

		public void SendBlocked(string s)
		{
			SendBlocked(Encoding.ASCII.GetBytes(s));
		}

		/// <summary>
		/// Throws away whatever was received and not yet read.
		/// </summary>
		public void Flush()
		{
			try
			{
				sp.DiscardInBuffer();
			}
			catch (Exception e)
			{
				throw new CommPortException(e.Message);
			}
		}
	}

	public class CommPortException : Exception
	{
		public CommPortException(string message) : base(message)
		{
		}
	}
}
