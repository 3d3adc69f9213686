/*
 * Provides a read-only property descriptor whose value is the component object itself, reported as
 * the type passed to the constructor.
 */
namespace SysaVo.WinForms.Data.Internal {
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

public class TypedPropertyDescriptor : PropertyDescriptor {
	public TypedPropertyDescriptor(string name, Type type) : base(name, null) { this.propertyType = type; }
	public override Type PropertyType { get { return this.propertyType; } }
	/// <summary>
	/// Returns the object it is given unchanged, so the descriptor exposes the whole item rather
	/// than one member of it.
	/// </summary>
	public override object GetValue(object component) { return component; }
	public override bool IsReadOnly { get { return true; } }
	public override void ResetValue(object component) { }
	public override void SetValue(object component, object value) { }
	public override bool ShouldSerializeValue(object component) { return false; }
	public override bool CanResetValue(object component) { return false; }
	public override Type ComponentType { get { return null; } }
	private Type propertyType;
}
}
