/*
 * Supplies description attributes whose text is replaced, on first read, by a string from an XML
 * file beside the executing assembly, falling back to the given text. All instances share one
 * static lookup table, built by the first localization and never reloaded. A separate class holds
 * a static suffix string.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

#pragma warning disable 1591

namespace SysaVo.WinForms.Internal
{
internal class DocumentSuffix
{
	public static string Suffix;

	public DocumentSuffix()
	{
	}

	static DocumentSuffix()
	{
		Suffix = ".8";
	}
}

[ComVisible(false)]
[AttributeUsage(AttributeTargets.All)]
internal sealed class XmlDescriptionAttribute : DescriptionAttribute
{
	private bool namesConverted;
	private static StringDictionary globalStrings;

	public XmlDescriptionAttribute()
	{
	}

	public XmlDescriptionAttribute(string val) : base(val)
	{
	}

	private static StringDictionary GlobalStrings
	{
		get
		{
			return globalStrings;
		}
		set
		{
			globalStrings = value;
		}
	}

	private void ReadSchema()
	{
		string persistName = Assembly.GetExecutingAssembly().Location;
		string persistFilename = Path.GetFileNameWithoutExtension(persistName) + ".xml";
		string persistFullname = Path.Combine(Path.GetDirectoryName(persistName), persistFilename);
		if (File.Exists(persistFullname))
		{
			var persistDoc = new XmlDocument();
			// A null resolver keeps the loader from fetching external resources the file refers
			// to.
			persistDoc.XmlResolver = null;
			persistDoc.Load(persistFullname);
			foreach (XmlNode rootNode in persistDoc.DocumentElement.ChildNodes)
			{
				if (rootNode.Name == "members")
				{
					foreach (XmlNode memberNode in rootNode.ChildNodes)
					{
						XmlAttribute nameAttr = memberNode.Attributes["name"];
						if (nameAttr != null)
						{
							string name = nameAttr.Value;
							if (name != null)
							{
								// Drops the text up to and including the second dot, so "P:A.B.C"
								// becomes "C"; a name with fewer than two dots stays whole.
								int start = name.IndexOf('.');
								start = name.IndexOf('.', start + 1);
								name = name.Substring(start + 1);
								try
								{
									GlobalStrings.Add(name, memberNode.ChildNodes[0].InnerText);
								}
								catch (ArgumentException)
								{

									// Duplicate. Ignore

								}
							}
						}
					}
					// Only the first members element is read.
					break;
				}
			}
		}
	}

	public override string Description
	{
		get
		{
			if (namesConverted == false)
			{
				// Set before localizing, so later reads return the stored text without another
				// lookup.
				namesConverted = true;
				DescriptionValue = Localize(base.Description);
			}
			return base.Description;
		}
	}

	private string Localize(string origVal)
	{
		string newVal;
		if (GlobalStrings == null)
		{
			// Created before reading, so a missing or corrupt file leaves it empty or partly
			// filled, and the file is not read again. StringDictionary lookups ignore key case.
			GlobalStrings = new StringDictionary();
			try
			{
				ReadSchema();
			}
			catch (XmlException)
			{
				// ignore the corrupt schema
			}
		}
		newVal = GlobalStrings[origVal];
		if (newVal == null)
		{
			newVal = origVal;
		}
		return newVal;
	}
}
}

namespace System.Runtime.CompilerServices
{
	internal class ExtensionAttribute : Attribute
	{
		public ExtensionAttribute()
		{
		}
	}
}
