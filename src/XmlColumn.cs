using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.XPath;

using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// A column defined in code for an <see cref="XmlDataProvider"/>.
	/// </summary>
	public class XmlColumn
	{
		/// <summary>
		/// Gets or sets the name of the child element or attribute holding the column's value.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the type of the column's values.
		/// </summary>
		public Type Type { get; set; }

		/// <summary>
		/// Gets or sets the description of the column.
		/// </summary>
		public string Description { get; set; }
	}

	/// <summary>
	/// The columns defined in code for an <see cref="XmlDataProvider"/>.
	/// </summary>
	public class XmlColumnCollection : Collection<XmlColumn>
	{
	}

	/// <summary>
	/// Reads a column from a row node: the child element or attribute named like the column, parsed with
	/// the provider's Culture and DateFormat.
	/// </summary>
	internal sealed class XmlColumnDescriptor : TypedPropertyDescriptor
	{
		private XmlDataProvider owner;
		private string description;

		public XmlColumnDescriptor(XmlDataProvider owner, string name, Type type, string description)
			: base(name, type)
		{
			this.owner = owner;
			this.description = description;
		}

		public override string Description
		{
			get { return description; }
		}

		public override object GetValue(object component)
		{
			XPathNavigator cell = component as XPathNavigator;
			if (cell == null)
				cell = ((IXPathNavigable)component).CreateNavigator();
			else
				cell = cell.Clone();

			if (!cell.MoveToChild(Name, cell.NamespaceURI) && !cell.MoveToAttribute(Name, String.Empty))
				return null;

			string text = cell.Value;
			if (PropertyType == typeof(string))
				return text;
			if (text.Length == 0)
				return null;
			if (PropertyType == typeof(DateTime))
			{
				DateTime date;
				if (DateTime.TryParseExact(text, owner.DateFormat, owner.Culture, DateTimeStyles.None, out date))
					return date;
				return DateTime.Parse(text, owner.Culture);
			}
			return Convert.ChangeType(text, PropertyType, owner.Culture);
		}
	}

	/// <summary>
	/// Lookup tables shared by the XML data providers.
	/// </summary>
	internal static class LookupTables
	{
		/// <summary>
		/// Maps the column type names of a COLUMNS section to their indexes.
		/// </summary>
		public static Dictionary<string, int> ItemIndexes { get; set; }
	}
}
