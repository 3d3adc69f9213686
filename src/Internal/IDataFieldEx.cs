using System;
using System.ComponentModel;

using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;

using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines additional members of <see cref="DataField"/> objects used by the SysaVo.WinForms.Data assemblies.
	/// </summary>
	/// <remarks>
	/// You normally add data field objects of the types defined by this assembly to <see cref="DataDefinitionBase.DataFields"/>
	/// property of DataDefinition objects.
	/// </remarks>
	[CLSCompliant(false)]
	public interface IDataFieldEx
	{
		/// <summary>
		/// Gets current value of a dynamic property.
		/// </summary>
		/// <param name="propertyName">
		/// The name of the property to retrieve the value for.
		/// </param>
		/// <returns>
		/// An object representing the current value of the dynamic property.
		/// </returns>
		/// <remarks>
		/// The <see cref="DataField"/> class implements its own notion of properties. Borrowing terminology from C#, we call these dynamic properties. Dynamic properties use the <see cref="IPersistable"/> interface to restore dynamic property instances as appropriate when <see cref="IUserRestorableAssociation.Restore(object)"/> is called.
		/// </remarks>
		IPersistable GetDynamicProperty(string propertyName);
		
		/// <summary>
		/// Sets a dynamic property.
		/// </summary>
		/// <param name="propertyName">
		/// The name of the property to set.
		/// </param>
		/// <param name="propertyValue">
		/// An object which defines the new value for the specified property.
		/// </param>
		/// <remarks>
		/// The <see cref="DataField"/> class implements its own notion of properties. Borrowing terminology from C#, we call these dynamic properties. Dynamic properties use the <see cref="IPersistable"/> interface to restore dynamic property instances as appropriate when <see cref="IUserRestorableAssociation.Restore(object)"/> is called.
		/// </remarks>
		void SetDynamicProperty(string propertyName, IPersistable propertyValue);

		/// <summary>
		/// Gets or sets stored descriptors of the data field.
		/// </summary>
		PropertyDescriptor[] PropertyDescriptors
		{
			// Stored descriptors for the data field. PropertyDescriptorCount reports how many are
			// held.
			get;
			// Replacing the array replaces all stored descriptors at once.
			set;
		}
		
		/// <summary>
		/// Gets an item descriptor of the data field.
		/// </summary>
		PropertyDescriptor ItemDescriptor
		{
			// The descriptor for the field's item, separate from the stored array.
			get;
		}

		/// <summary>
		/// Creates a renderable item that extracts its value from data fields the data field consists of.
		/// </summary>
		/// <returns>
		/// The renderable item created.
		/// </returns>
		/// <remarks>
		/// <para>The object returned from this method can then be used to display free-form text with embedded data fields in controls such as owner-drawn grids and lists.</para>
		/// <para><b>Usage Notes</b>:  Some data fields may not support this functionality, in which case an exception will be thrown by this method.</para>
		/// </remarks>
		FormatStringExpander.IRenderableItem CreateRenderableItem();
		
		/// <summary>
		/// Creates a leaf operand that appears in filtering/sorting expressions. This method has two overloads.
		///  Please see the other overload for documentation.
		/// </summary>
		/// <param name="value">
		/// The value of the leaf operand.
		/// </param>
		/// <returns>
		/// The leaf operand created.
		/// </returns>
		ILeafOperand CreateLeafOperand(object value);
		
		/// <summary>
		/// Creates a leaf operand that appears in filtering/sorting expressions.
		/// </summary>
		/// <returns>
		/// The leaf operand created.
		/// </returns>
		/// <remarks>
		/// This method will return a column reference for all data fields except where constant fields are returned - the 
		/// method in that case will create a constant.
		/// </remarks>
		ILeafOperand CreateLeafOperand();

		/// <summary>
		/// Returns a copy of the data field (excluding dynamic properties).
		/// </summary>
		/// <returns>
		/// The clone created.
		/// </returns>
		DataField Clone();

		/// <summary>
		/// Returns an object for editing filtering condition for the data field.
		/// </summary>
		/// <returns>Filtering condition editor for the data field. </returns>
		ConditionEditorContainer GetFilterEditor();
		
		/// <summary>
		/// Returns a filtering condition editor for a specified data field.
		/// </summary>
		/// <param name="condition">
		/// A filtering expression to be edited.
		/// </param>
		/// <returns>
		/// A filtering condition editor.
		/// </returns>
		ConditionEditorContainer GetFilterEditor(TreeFieldFilteringConditionContainer condition);
		
		/// <summary>
		/// Gets a container to which the data field belongs.
		/// </summary>
		IDataFieldContainer Container
		{
			// The container this field belongs to, whose DataFields collection holds it.
			get;
		}
		
		/// <summary>
		/// Gets the number of stored descriptors (which the data field has).
		/// </summary>
		int PropertyDescriptorCount
		{
			// The number of stored descriptors, which may differ from the array length callers
			// expect if they do not use this count.
			get;
		}
		
		/// <summary>
		/// Provides a double converter object for the data field.
		/// </summary>
		NumericConverter DoubleConverter
		{
			// Converts field values to double for numeric use.
			get;
		}
		
		/// <summary>
		/// Occurs when first row of data in a data source is read.
		/// </summary>
		event EventHandler ReadStart;
		
		/// <summary>
		/// Occurs after each row of data in a data source is read.
		/// </summary>
		event EventHandler RowRead;
		
		/// <summary>
		/// Raises the <see cref="ReadStart"/> event.
		/// </summary>
		void OnReadStart();
		
		/// <summary>
		/// Raises the <see cref="RowRead"/> event.
		/// </summary>
		/// <param name="dataRow">
		/// The data row that was read.
		/// </param>
		void OnRowRead(object dataRow);

		/// <summary>
		/// Gets a value of true if any of the events are hooked up to by the application.
		/// </summary>
		bool HasEvents
		{
			// Lets readers skip raising ReadStart and RowRead per row when no handler is attached.
			get;
		}
	}
}
