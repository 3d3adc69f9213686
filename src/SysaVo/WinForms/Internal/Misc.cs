using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Marks an object whose strings can be looked up by name.
	/// </summary>
	public interface IStringIndexed
	{
	}

	/// <summary>
	/// Supplies the culture and the string table for the objects it hosts.
	/// </summary>
	public interface IStringAmbient
	{
		CultureInfo Culture { get; }
		string GetStringFromTable(string key);
	}

	/// <summary>
	/// An object that takes its strings and culture from an <see cref="IStringAmbient"/>.
	/// </summary>
	public interface IRequireStringAmbient
	{
		void SetAmbient(IStringAmbient ambient);
	}

	/// <summary>
	/// Trace output of the library.
	/// </summary>
	internal static class TraceManager
	{
		private static readonly TraceSource source = new TraceSource("SysaVo.WinForms.Data");

		public static void TraceEvent(TraceEventType eventType, string format, params object[] args)
		{
			source.TraceEvent(eventType, 0, format, args);
		}
	}

	/// <summary>
	/// Lets the designer serialize an object as a call of its parameterless constructor followed by its properties.
	/// </summary>
	public class InstanceDescriptorConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor) && value != null)
			{
				ConstructorInfo constructor = value.GetType().GetConstructor(Type.EmptyTypes);
				return new InstanceDescriptor(constructor, null, false);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Shows a collection property as "(Collection)" in a property grid.
	/// </summary>
	public class CollectionTypeConverter : CollectionConverter
	{
	}
}
