/*
 * Gives derived settings classes save and load through XmlSerializer. Saving uses the object's
 * runtime type; loading uses the Type the caller passes. Every overload without an AutoClose flag
 * forwards with true, so the stream, reader or writer is closed in a finally block even when
 * serialization throws. Path-based Save deletes and recreates the file; path-based Load opens it
 * read-only. Callers cast the loaded result back to its concrete type.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace EnvoyWatch
{
	/// <summary>
	/// Base class for objects that save and load themselves as XML.
	/// </summary>
	public abstract class XmlSerializationBase
	{
		public XmlSerializationBase()
		{
		}

		public void Save(string sFilePath)
		{
			// The old contents are removed before serializing, so an exception during Serialize
			// leaves the file empty or partial.
			File.Delete(sFilePath);
			Save(File.Create(sFilePath), true);
		}

		public void Save(FileStream fs)
		{
			// A null stream only shows a message; the call still goes on to Save(fs, true).
			if (fs == null)
				MessageBox.Show("Error!  FileStream is null!");
			Save(fs, true);
		}

		public void Save(FileStream fs, bool AutoClose)
		{
			if (fs == null)
				MessageBox.Show("Error!  FileStream is null!");
			XmlSerializer serializer = null;
			try
			{
				// Using this.GetType() writes the derived class's public fields under its XmlRoot
				// name, not the base type's.
				serializer = new XmlSerializer(this.GetType());
				serializer.Serialize(fs, this);
			}
			finally
			{
				// With AutoClose false the caller keeps ownership of the stream and must close it.
				if (AutoClose)
					fs.Close();
			}
		}

		public void Save(XmlWriter writer)
		{
			if (writer == null)
				MessageBox.Show("Error!  XmlWriter is null!");
			Save(writer, true);
		}

		public void Save(XmlWriter writer, bool AutoClose)
		{
			if (writer == null)
				MessageBox.Show("Error!  XmlWriter is null!");
			XmlSerializer serializer = null;
			try
			{
				serializer = new XmlSerializer(this.GetType());
				serializer.Serialize(writer, this);
			}
			finally
			{
				if (AutoClose)
					writer.Close();
			}
		}

		public void Save(TextWriter writer)
		{
			if (writer == null)
				MessageBox.Show("Error!  TextWriter is null!");
			Save(writer, true);
		}

		public void Save(TextWriter writer, bool AutoClose)
		{
			if (writer == null)
				MessageBox.Show("Error!  TextWriter is null!");
			XmlSerializer serializer = null;
			try
			{
				serializer = new XmlSerializer(this.GetType());
				serializer.Serialize(writer, this);
			}
			finally
			{
				if (AutoClose)
					writer.Close();
			}
		}

		/// <summary>
		/// objectType must match the file's root element; DisplayCalibration passes
		/// typeof(displaycalib) and casts the result back.
		/// </summary>
		public static XmlSerializationBase Load(string sFilePath, Type objectType)
		{
			return Load(File.OpenRead(sFilePath), objectType, true);
		}

		public static XmlSerializationBase Load(FileStream fs, Type objectType)
		{
			return Load(fs, objectType, true);
		}

		public static XmlSerializationBase Load(FileStream fs, Type objectType, bool AutoClose)
		{
			XmlSerializer serializer = null;
			try
			{
				serializer = new XmlSerializer(objectType);
				// Deserialize throws InvalidOperationException on malformed XML or a root element
				// that doesn't match objectType; the finally still closes the stream.
				return (XmlSerializationBase)serializer.Deserialize(fs);
			}
			finally
			{
				if (AutoClose)
					fs.Close();
			}
		}

		public static XmlSerializationBase Load(XmlReader reader, Type objectType)
		{
			return Load(reader, objectType, true);
		}

		public static XmlSerializationBase Load(XmlReader reader, Type objectType, bool AutoClose)
		{
			XmlSerializer serializer = null;
			try
			{
				serializer = new XmlSerializer(objectType);
				return (XmlSerializationBase)serializer.Deserialize(reader);
			}
			finally
			{
				if (AutoClose)
					reader.Close();
			}
		}

		public static XmlSerializationBase Load(TextReader reader, Type objectType)
		{
			return Load(reader, objectType, true);
		}

		public static XmlSerializationBase Load(TextReader reader, Type objectType, bool AutoClose)
		{
			XmlSerializer serializer = null;
			try
			{
				serializer = new XmlSerializer(objectType);
				return (XmlSerializationBase)serializer.Deserialize(reader);
			}
			finally
			{
				if (AutoClose)
					reader.Close();
			}
		}
	}
}
