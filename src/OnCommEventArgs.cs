using System;

namespace EnvoyWatch
{
	/// <summary>
	/// This is our event type. This type of event is thrown when a complete
	/// package is returned from the Envoy
	/// </summary>
	
	// This class allows you to pass data in the event message
	public class OnCommEventArgs : EventArgs
	{
		public string s;
		public OnCommEventArgs(string s)
		{
			this.s = s;
		}
		public OnCommEventArgs(char ch)
		{
			s = "";
			s += ch;
		}
		public OnCommEventArgs(byte b)
		{
			// Bytes above 127 decode as '?' under ASCII rather than throwing.
			s = System.Text.Encoding.ASCII.GetString(new byte[1]{b},0,1);
		}
		public OnCommEventArgs(byte[] b)
		{
			// A null array throws here; an empty array gives an empty string.
			s = System.Text.Encoding.ASCII.GetString(b,0,b.Length);
		}
	}
}
