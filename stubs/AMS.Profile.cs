// Stand-in for the AMS.Profile library (classes Profile and Xml), which no package registry serves.
// It keeps sections and entries in one XML file beside the program, with only the members that the
// program calls; the file is read on each call and written on each change.
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace AMS.Profile
{
	/// <summary>
	/// Entries grouped in sections; values are kept as their text.
	/// </summary>
	public abstract class Profile
	{
		/// <summary>
		/// Null when the section or the entry is missing.
		/// </summary>
		public abstract object GetValue(string section, string entry);

		public abstract void SetValue(string section, string entry, object value);

		/// <summary>
		/// Null when the section is missing.
		/// </summary>
		public abstract string[] GetEntryNames(string section);

		public abstract void RemoveSection(string section);

		public string GetValue(string section, string entry, string defaultValue)
		{
			object value = GetValue(section, entry);
			return value == null ? defaultValue : value.ToString();
		}
	}

	/// <summary>
	/// The file holds &lt;profile&gt;&lt;section name="..."&gt;&lt;entry name="..."&gt;value&lt;/entry&gt;...
	/// </summary>
	public class Xml : Profile
	{
		public readonly string Name;

		/// <summary>
		/// The file is named after the program's file, GraphicDisplay.exe.xml, and sits in its
		/// folder.
		/// </summary>
		public Xml()
		{
			Name = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
				Path.GetFileName(Application.ExecutablePath) + ".xml");
		}

		private XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(Name))
				doc.Load(Name);
			else
				doc.AppendChild(doc.CreateElement("profile"));
			return doc;
		}

		private static XmlElement FindSection(XmlDocument doc, string section)
		{
			foreach (XmlElement element in doc.DocumentElement.SelectNodes("section"))
				if (element.GetAttribute("name") == section)
					return element;
			return null;
		}

		private static XmlElement FindEntry(XmlElement section, string entry)
		{
			foreach (XmlElement element in section.SelectNodes("entry"))
				if (element.GetAttribute("name") == entry)
					return element;
			return null;
		}

		public override object GetValue(string section, string entry)
		{
			XmlElement sectionElement = FindSection(Load(), section);
			XmlElement entryElement = sectionElement == null ? null : FindEntry(sectionElement, entry);
			return entryElement == null ? null : entryElement.InnerText;
		}

		public override void SetValue(string section, string entry, object value)
		{
			XmlDocument doc = Load();
			XmlElement sectionElement = FindSection(doc, section);
			if (sectionElement == null)
			{
				sectionElement = doc.CreateElement("section");
				sectionElement.SetAttribute("name", section);
				doc.DocumentElement.AppendChild(sectionElement);
			}
			XmlElement entryElement = FindEntry(sectionElement, entry);
			if (entryElement == null)
			{
				entryElement = doc.CreateElement("entry");
				entryElement.SetAttribute("name", entry);
				sectionElement.AppendChild(entryElement);
			}
			entryElement.InnerText = value == null ? "" : value.ToString();
			doc.Save(Name);
		}

		public override string[] GetEntryNames(string section)
		{
			XmlElement sectionElement = FindSection(Load(), section);
			if (sectionElement == null)
				return null;
			ArrayList names = new ArrayList();
			foreach (XmlElement element in sectionElement.SelectNodes("entry"))
				names.Add(element.GetAttribute("name"));
			return (string[])names.ToArray(typeof(string));
		}

		public override void RemoveSection(string section)
		{
			XmlDocument doc = Load();
			XmlElement sectionElement = FindSection(doc, section);
			if (sectionElement == null)
				return;
			doc.DocumentElement.RemoveChild(sectionElement);
			doc.Save(Name);
		}
	}
}
