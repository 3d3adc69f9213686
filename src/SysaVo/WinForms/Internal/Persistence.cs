using System;
using System.Collections;
using System.Globalization;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// How a reader or writer persists properties.
	/// </summary>
	[Flags]
	public enum PersistStyle
	{
		/// <summary>Full load: properties not found in the stream are reset.</summary>
		None = 0,
		/// <summary>Apply the stored properties over the current ones: values not read are kept.</summary>
		ApplyProperties = 1
	}

	/// <summary>
	/// Common part of <see cref="IPersistReader"/> and <see cref="IPersistWriter"/>.
	/// </summary>
	public interface IPersistBase
	{
		PersistStyle Style { get; }
	}

	/// <summary>
	/// An object that saves and restores its state through a persist writer and reader.
	/// </summary>
	public interface IPersistable
	{
		void Save(IPersistWriter writer);
		void Load(IPersistReader reader);
	}

	/// <summary>
	/// Writes named values.
	/// </summary>
	public interface IPersistWriter : IPersistBase
	{
		void Write(string name, bool value);
		void Write(string name, int value);
		void Write(string name, string value);
		void Write(string name, double value);
		void Write(string name, DateTime value);
		void Write(string name, Type value);
		void Write(string name, CultureInfo value);
		void WriteObject(string name, object value, Type type);
		void WriteObject(string name, object value);
		void WriteCollection(string name, ICollection collection, Type collectionType, Type itemType);
		void WriteCollection(string name, ICollection collection, Type collectionType);
		void WriteEnum(string name, ulong value, Type enumType);
		void WriteGeneric(string name, object value, Type type);
		void WriteArray(string name, Array array, Type arrayType, Type elementType);
	}

	/// <summary>
	/// Reads named values; each read tells whether the value was found.
	/// </summary>
	public interface IPersistReader : IPersistBase
	{
		bool Read(string name, ref bool value);
		bool Read(string name, ref int value);
		bool Read(string name, ref string value);
		bool Read(string name, ref double value);
		bool Read(string name, ref DateTime value);
		bool Read(string name, ref Type value);
		bool Read(string name, ref CultureInfo value);
		object ReadObject(string name, object current, Type type, out bool read);
		object ReadCollection(string name, ICollection current, Type collectionType, Type itemType, out bool read);
		object ReadGeneric(string name, Type type, object current, out bool read);
		object ReadArray(string name, Array current, Type arrayType, Type elementType, out bool read);
		object ReadEnum(string name, Type enumType, out bool read);
	}
}
