/*
 * Stores the window size as UTF-8 XML with XmlSerializer. Load returns null rather than a default
 * object when the file is absent, so callers must supply their own defaults.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;

#pragma warning disable 0219

public class Settings
{
	/// <summary>
	/// A fresh Settings starts at 640 by 480, and deserialization then overwrites this value with
	/// the stored size.
	/// </summary>
	public Size size = new Size (640, 480);

	static public Settings Load (string fileName)
	{
		if (!File.Exists (fileName)) {
			return null;
		}
		XmlSerializer serializer = new XmlSerializer (typeof(Settings));
		FileStream fileStream = new FileStream (fileName, FileMode.Open);
		StreamReader streamReader = new StreamReader (fileStream, System.Text.UTF8Encoding.UTF8);
		XmlReaderSettings readerSettings = new XmlReaderSettings ();
		readerSettings.DtdProcessing = DtdProcessing.Prohibit;
		readerSettings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create (streamReader, readerSettings);
		Settings r;
		try {
			// Parse errors propagate to the caller after the finally block closes the reader and
			// streams.
			r = (Settings)serializer.Deserialize (xmlReader);
		} finally {
			xmlReader.Close ();
			streamReader.Close ();
			fileStream.Close ();
		}
		return r;
	}

	public bool Save (string fileName)
	{
		if (File.Exists (fileName)) {
			File.Delete (fileName);
		}
		bool r = false;
		FileStream fileStream = null;
		StreamWriter streamWriter = null;
		try {
			XmlSerializer serializer = new XmlSerializer (typeof(Settings));
			fileStream = new FileStream (fileName, FileMode.Create);
			streamWriter = new StreamWriter (fileStream, System.Text.UTF8Encoding.UTF8);
			serializer.Serialize (streamWriter, this);
			r = true;
		} catch (Exception e) {
			// Errors are printed and turned into a false return, and the streams are closed
			// afterwards.
			Console.WriteLine (e.ToString ());
		}
		if (streamWriter != null) {
			streamWriter.Close ();
			streamWriter = null;
		}
		if (fileStream != null) {
			fileStream.Close ();
			fileStream = null;
		}
		return r;
	}
}
