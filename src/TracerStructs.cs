using System.Runtime.InteropServices;

namespace EnvoyWatch
{
	/// <summary>
	/// A WECO packet as received, un-escaped and starting with its SOM byte. Values are in
	/// hundredths of mm.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WECO_Trace
	{
		public byte som;
		public short dbl;
		public short circ;
		public short startpoint;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 511)]
		public short[] points;
	}

	/// <summary>
	/// The two bytes sent to a WECO tracer after the ACK.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WECO_Response
	{
		public byte rsp;
		public byte eom;
	}

	/// <summary>
	/// One Optronics Binary shape value in hundredths of mm.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Optronics_Word
	{
		public ushort wd;
	}
}
