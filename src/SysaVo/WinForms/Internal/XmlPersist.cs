using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Writes persisted objects as XML: one element per value, named after it. An object's element
	/// holds what its <see cref="IPersistable.Save"/> writes and, when its type is not the declared
	/// one, a "type" attribute; a null value is an element with null="true"; the items of a
	/// collection or array are "Item" elements.
	/// </summary>
	public class XmlPersistWriter : IPersistWriter
	{
		internal const string TypeAttribute = "type";
		internal const string NullAttribute = "null";
		internal const string ItemName = "Item";

		private readonly XmlWriter writer;
		private readonly PersistStyle style;

		public XmlPersistWriter(XmlWriter writer) : this(writer, PersistStyle.None)
		{
		}

		public XmlPersistWriter(XmlWriter writer, PersistStyle style)
		{
			this.writer = writer;
			this.style = style;
		}

		public PersistStyle Style
		{
			get { return style; }
		}

		/// <summary>
		/// The text form of a simple value, read back by <see cref="XmlPersistReader.FromText"/>.
		/// </summary>
		internal static string ToText(object value)
		{
			if (value is string)
				return (string)value;
			if (value is bool)
				return XmlConvert.ToString((bool)value);
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is float)
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is DateTime)
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			if (value is TimeSpan)
				return XmlConvert.ToString((TimeSpan)value);
			if (value is Type)
				return ((Type)value).AssemblyQualifiedName;
			if (value is CultureInfo)
				return ((CultureInfo)value).Name;
			if (value is Enum || value is IConvertible)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			return TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
		}

		private void WriteText(string name, object value)
		{
			writer.WriteStartElement(XmlConvert.EncodeLocalName(name));
			if (value == null)
				writer.WriteAttributeString(NullAttribute, "true");
			else
				writer.WriteString(ToText(value));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Starts the element of a value; false (and the element closed) when the value is null.
		/// </summary>
		private bool StartElement(string name, object value, Type type)
		{
			writer.WriteStartElement(XmlConvert.EncodeLocalName(name));
			if (value == null)
			{
				writer.WriteAttributeString(NullAttribute, "true");
				writer.WriteEndElement();
				return false;
			}
			if (value.GetType() != type)
				writer.WriteAttributeString(TypeAttribute, value.GetType().AssemblyQualifiedName);
			return true;
		}

		private void WriteItems(IEnumerable items, Type itemType)
		{
			foreach (object item in items)
				WriteObject(ItemName, item, itemType);
		}

		public void Write(string name, bool value)
		{
			WriteText(name, value);
		}

		public void Write(string name, int value)
		{
			WriteText(name, value);
		}

		public void Write(string name, string value)
		{
			WriteText(name, value);
		}

		public void Write(string name, double value)
		{
			WriteText(name, value);
		}

		public void Write(string name, DateTime value)
		{
			WriteText(name, value);
		}

		public void Write(string name, Type value)
		{
			WriteText(name, value);
		}

		public void Write(string name, CultureInfo value)
		{
			WriteText(name, value);
		}

		/// <summary>
		/// Writes the value; its type is recorded when <paramref name="type"/> is null or differs.
		/// </summary>
		public void WriteObject(string name, object value, Type type)
		{
			if (!StartElement(name, value, type))
				return;
			IPersistable persistable = value as IPersistable;
			if (persistable != null)
				persistable.Save(this);
			else if (value is Array)
				WriteItems((Array)value, value.GetType().GetElementType());
			else
				writer.WriteString(ToText(value));
			writer.WriteEndElement();
		}

		public void WriteObject(string name, object value)
		{
			WriteObject(name, value, null);
		}

		public void WriteCollection(string name, ICollection collection, Type collectionType, Type itemType)
		{
			if (!StartElement(name, collection, collectionType))
				return;
			WriteItems(collection, itemType);
			writer.WriteEndElement();
		}

		public void WriteCollection(string name, ICollection collection, Type collectionType)
		{
			WriteCollection(name, collection, collectionType, null);
		}

		public void WriteEnum(string name, ulong value, Type enumType)
		{
			WriteText(name, Enum.ToObject(enumType, value));
		}

		public void WriteGeneric(string name, object value, Type type)
		{
			WriteObject(name, value, type);
		}

		public void WriteArray(string name, Array array, Type arrayType, Type elementType)
		{
			if (!StartElement(name, array, arrayType))
				return;
			WriteItems(array, elementType ?? array.GetType().GetElementType());
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Reads what <see cref="XmlPersistWriter"/> writes. Each element is read once: a second read
	/// of a name finds the next element of that name.
	/// </summary>
	public class XmlPersistReader : IPersistReader
	{
		private readonly XmlNode node;
		private readonly PersistStyle style;
		private readonly List<XmlNode> consumed = new List<XmlNode>();

		/// <summary>
		/// Reads the document of the XML reader; its root element is the first value.
		/// </summary>
		public XmlPersistReader(XmlReader reader) : this(reader, PersistStyle.None)
		{
		}

		public XmlPersistReader(XmlReader reader, PersistStyle style)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(reader);
			this.node = document;
			this.style = style;
		}

		/// <summary>
		/// Reads the values in the element.
		/// </summary>
		public XmlPersistReader(XmlNode node) : this(node, PersistStyle.None)
		{
		}

		public XmlPersistReader(XmlNode node, PersistStyle style)
		{
			this.node = node;
			this.style = style;
		}

		public PersistStyle Style
		{
			get { return style; }
		}

		private XmlElement Find(string name)
		{
			string encoded = XmlConvert.EncodeLocalName(name);
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && child.Name == encoded && !consumed.Contains(child))
				{
					consumed.Add(child);
					return (XmlElement)child;
				}
			}
			return null;
		}

		private static bool IsNull(XmlElement element)
		{
			return element.GetAttribute(XmlPersistWriter.NullAttribute) == "true";
		}

		/// <summary>
		/// The type recorded in the element, else the declared one, else that of the current value.
		/// </summary>
		private static Type GetType(XmlElement element, Type type, object current)
		{
			string typeName = element.GetAttribute(XmlPersistWriter.TypeAttribute);
			if (typeName.Length > 0)
				return Type.GetType(typeName, true);
			return type ?? (current == null ? null : current.GetType());
		}

		/// <summary>
		/// The simple value written by <see cref="XmlPersistWriter.ToText"/>.
		/// </summary>
		internal static object FromText(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string) || type == typeof(object))
				return text;
			if (type == typeof(bool))
				return XmlConvert.ToBoolean(text);
			if (type == typeof(DateTime))
				return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
			if (type == typeof(TimeSpan))
				return XmlConvert.ToTimeSpan(text);
			if (typeof(Type).IsAssignableFrom(type))
				return Type.GetType(text, true);
			if (typeof(CultureInfo).IsAssignableFrom(type))
				return CultureInfo.GetCultureInfo(text);
			if (type.IsEnum)
				return Enum.Parse(type, text);
			if (typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			// An object without a text form or state of its own (an aggregation method) is stored by its type.
			return converter.CanConvertFrom(typeof(string)) ? converter.ConvertFromInvariantString(text) : Activator.CreateInstance(type, true);
		}

		private bool ReadText<T>(string name, ref T value)
		{
			XmlElement element = Find(name);
			if (element == null)
				return false;
			value = IsNull(element) ? default(T) : (T)FromText(element.InnerText, typeof(T));
			return true;
		}

		/// <summary>
		/// The value held in the element: an <see cref="IPersistable"/> is created (or, when the
		/// style applies properties, the current one of that type is used) and loaded from it.
		/// </summary>
		private object ReadValue(XmlElement element, object current, Type type)
		{
			if (IsNull(element))
				return null;
			type = GetType(element, type, current);
			if (typeof(IPersistable).IsAssignableFrom(type))
			{
				object value = current != null && current.GetType() == type && (style & PersistStyle.ApplyProperties) != PersistStyle.None
					? current : Activator.CreateInstance(type, true);
				((IPersistable)value).Load(new XmlPersistReader(element, style));
				return value;
			}
			if (type.IsArray)
				return ReadItems(element, type.GetElementType());
			return FromText(element.InnerText, type);
		}

		private Array ReadItems(XmlElement element, Type elementType)
		{
			List<object> items = new List<object>();
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && child.Name == XmlPersistWriter.ItemName)
					items.Add(ReadValue((XmlElement)child, null, elementType));
			}
			Array array = Array.CreateInstance(elementType, items.Count);
			for (int i = 0; i < items.Count; i++)
				array.SetValue(items[i], i);
			return array;
		}

		public bool Read(string name, ref bool value)
		{
			return ReadText(name, ref value);
		}

		public bool Read(string name, ref int value)
		{
			return ReadText(name, ref value);
		}

		public bool Read(string name, ref string value)
		{
			return ReadText(name, ref value);
		}

		public bool Read(string name, ref double value)
		{
			return ReadText(name, ref value);
		}

		public bool Read(string name, ref DateTime value)
		{
			return ReadText(name, ref value);
		}

		public bool Read(string name, ref Type value)
		{
			return ReadText(name, ref value);
		}

		public bool Read(string name, ref CultureInfo value)
		{
			return ReadText(name, ref value);
		}

		public object ReadObject(string name, object current, Type type, out bool read)
		{
			XmlElement element = Find(name);
			read = element != null;
			return read ? ReadValue(element, current, type) : current;
		}

		/// <summary>
		/// Creates a collection of the recorded or given type and adds the items read to it.
		/// </summary>
		public object ReadCollection(string name, ICollection current, Type collectionType, Type itemType, out bool read)
		{
			XmlElement element = Find(name);
			read = element != null;
			if (!read)
				return current;
			if (IsNull(element))
				return null;
			Type type = GetType(element, collectionType, current);
			object collection = Activator.CreateInstance(type, true);
			IList list = collection as IList;
			MethodInfo add = list != null ? null : FindAdd(type);
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child.NodeType != XmlNodeType.Element || child.Name != XmlPersistWriter.ItemName)
					continue;
				object item = ReadValue((XmlElement)child, null, itemType);
				if (list != null)
					list.Add(item);
				else
					add.Invoke(collection, new object[] { item });
			}
			return collection;
		}

		private static MethodInfo FindAdd(Type type)
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (method.Name == "Add" && method.GetParameters().Length == 1)
					return method;
			}
			throw new MissingMethodException(type.FullName, "Add");
		}

		public object ReadGeneric(string name, Type type, object current, out bool read)
		{
			return ReadObject(name, current, type, out read);
		}

		public object ReadArray(string name, Array current, Type arrayType, Type elementType, out bool read)
		{
			XmlElement element = Find(name);
			read = element != null;
			if (!read)
				return current;
			if (IsNull(element))
				return null;
			Type type = GetType(element, arrayType, current);
			return ReadItems(element, elementType ?? type.GetElementType());
		}

		/// <summary>
		/// The enum value, boxed; the zero value when not read.
		/// </summary>
		public object ReadEnum(string name, Type enumType, out bool read)
		{
			XmlElement element = Find(name);
			read = element != null;
			return read ? Enum.Parse(enumType, element.InnerText) : Enum.ToObject(enumType, 0);
		}
	}
}
