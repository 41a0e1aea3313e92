/*
 * Holds inbound and outbound directory and device settings, two flags and a file name as public
 * fields. The inherited save and load methods write and read each field as an XML element of the
 * attribute's name. Strings default to empty and flags to false.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace EnvoyWatch
{
	/// <summary>
	/// Summary description for AdvancedOptions.
	/// </summary>
	[XmlRoot("AdvancedOptions")]
	public class AdvancedOptions: XmlSerializationBase
	{
		[XmlElement("InboundDirectory")]
		public string InboundDirectory = "";
		[XmlElement("InboundDeviceID")]
		public string InboundDeviceID = "";
		[XmlElement("InboundDeviceName")]
		public string InboundDeviceName = "";
		[XmlElement("OutboundDirectory")]
		public string OutboundDirectory = "";
		[XmlElement("OutboundDeviceID")]
		public string OutboundDeviceID = "";
		[XmlElement("OutboundDeviceName")]
		public string OutboundDeviceName = "";
		[XmlElement("FTX_Ack")]
		public bool FTX_Ack = false;

		[XmlElement("Lensmaker_Elliptical")]
		public bool Lensmaker_Elliptical = false;
		[XmlElement("filename")]
		public string filename = "";

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create the object while
		/// loading.
		/// </summary>
		public AdvancedOptions()
		{

		}
	}
}
