/*
 * Keeps a list of file-name and title pairs and stores it as UTF-8 XML through XmlSerializer. Load
 * gives an empty list when the file is missing. Save deletes and rewrites the file, printing any
 * exception and returning false. Add matches entries by file name, so adding the same file again
 * updates its title instead of duplicating it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

[Serializable()]
public class Favorite
{
	public List<FavoriteItem> items = new List<FavoriteItem> ();

	static public Favorite Load (string fileName)
	{
		if (!File.Exists (fileName)) {
			return new Favorite ();
		}
		XmlSerializer serializer = new XmlSerializer (typeof(Favorite));
		FileStream fileStream = new FileStream (fileName, FileMode.Open);
		StreamReader streamReader = new StreamReader (fileStream, System.Text.UTF8Encoding.UTF8);
		XmlReaderSettings readerSettings = new XmlReaderSettings ();
		// DTD processing is prohibited and the resolver cleared, so the reader does not fetch
		// external entities.
		readerSettings.DtdProcessing = DtdProcessing.Prohibit;
		readerSettings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create (streamReader, readerSettings);
		Favorite r;
		// A malformed file makes Deserialize throw to the caller; the finally block still closes
		// all three readers.
		try {
			r = (Favorite)serializer.Deserialize (xmlReader);
		} finally {
			xmlReader.Close ();
			streamReader.Close ();
			fileStream.Close ();
		}
		return r;
	}

	public int Count {
		get {
			return items.Count;
		}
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
			XmlSerializer serializer = new XmlSerializer (typeof(Favorite));
			fileStream = new FileStream (fileName, FileMode.Create);
			streamWriter = new StreamWriter (fileStream, System.Text.UTF8Encoding.UTF8);
			serializer.Serialize (streamWriter, this);
			r = true;
		} catch (Exception e) {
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

	public FavoriteItem Add (string fileName, string title)
	{
		if (fileName == "") {
			return null;
		}
		FavoriteItem item = null;
		foreach (FavoriteItem i in items) {
			if (i.fileName == fileName) {
				item = i;
				break;
			}
		}
		if (item == null) {
			item = new FavoriteItem ();
			item.fileName = fileName;
			items.Add (item);
		}
		item.title = title;
		// An empty title falls back to the file's name, so "/music/a.mp3" with title "" becomes
		// "a.mp3".
		if (item.title == "") {
			item.title = Path.GetFileName (item.fileName);
		}
		return item;
	}

	public void Remove (FavoriteItem item)
	{
		// FavoriteItem does not override Equals, so only the very same instance is found and
		// removed.
		if (!items.Contains (item)) {
			return;
		}
		items.Remove (item);
	}

	public void Clear ()
	{
		items.Clear ();
	}
}

[Serializable()]
public class FavoriteItem
{

	public string fileName = "";
	public string title = "";
}
