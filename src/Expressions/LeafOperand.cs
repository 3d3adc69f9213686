/*
 * Implements the leaf node of an operand expression tree, whose value is either a constant of
 * TOutput or a data field read from a row. LeafOperand holds a LeafValue and a parent link.
 * LeafValue holds either FixedValue or DataField, and implicit conversions let a field or a
 * constant be assigned straight to Value. Evaluation runs GetTypedValue, then GetValue, then
 * LeafValue.GetValue, which returns the constant or converts the field's row value to TOutput.
 * Both classes keep a PropertyManager that tracks set and dirty properties. Nested state handling
 * goes from the operand into its LeafValue one level deeper, and Save/Load persist the properties
 * through the persist writer and reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SysaVo.WinForms;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Expressions
{
	public abstract class LeafOperand<TOutput, TDataField> : IPropertyManagerContainer, ILeafOperand, IPersistable, IOperand<TOutput>, IOperand
		where TDataField : DataField
	{
		// _CodeGen_ member Value(LeafValue)
		
		// _CodeGen_ write PropertyManagerStart

		private static readonly string[] _PropertyMap = new string[]
		{
			"Value",
			"Parent"
		};

		/// <summary>
		/// The index passed to Set, Reset and ShouldSerialize matches the entry's position in
		/// _PropertyMap: 0 is Value and 1 is Parent.
		/// </summary>
		private PropertyManager _PropertyManager = new PropertyManager(_PropertyMap, new int[]{1});
		private LeafOperand<TOutput, TDataField>.LeafValue _Value;
		private IOperand _Parent;

		private PropertyManager.ContainerCollection _GetPropertyManagerContainers()
		{
			// The LeafValue is the only nested container, registered at position 0; a null _Value
			// is still added here.
			PropertyManager.ContainerCollection containers = new PropertyManager.ContainerCollection(1);
			containers.Add(_Value, 0);
			return containers;
		}

		[CLSCompliant(false)]
		protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// Save this property manager's state.
			_PropertyManager.SaveState(savedPropertyManagers, level, index);

			// Recursively resolve containers of nested property values.
			isAnyPropertyDirty = isAnyPropertySet = false;
			// Children are saved one level deeper than this manager and are numbered from 0, so
			// RestorePropertyManagers must walk the same shape to read the state back in the same
			// order.
			_GetPropertyManagerContainers().ResolveNestedProperties(ref _PropertyManager, savedPropertyManagers, level + 1, 0, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
		}
		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
		}

		[CLSCompliant(false)]
		protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			// Restore this property manager's state.
			_PropertyManager.RestoreFromState(savedPropertyManagers, level, index);

			// Recursively restore containers of nested property values.
			_GetPropertyManagerContainers().RestorePropertyManagers(ref _PropertyManager, savedPropertyManagers, level + 1, 0, reverseOperations);
		}
		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
		}

		protected virtual void ResetDirty()
		{
			// Recursively reset dirty properties in containers of nested property values.
			_GetPropertyManagerContainers().ResetDirty(ref _PropertyManager);
		}
		void IPropertyManagerContainer.ResetDirty()
		{
			ResetDirty();
		}

		protected virtual void MakeSetDirty()
		{
			// Recursively make set properties dirty in containers of nested property values.
			_GetPropertyManagerContainers().MakeSetDirty(ref _PropertyManager);
		}
		void IPropertyManagerContainer.MakeSetDirty()
		{
			MakeSetDirty();
		}

		void IPersistable.Save(IPersistWriter writer)
		{
			Save(writer);
		}
		[CLSCompliant(false)]
		protected virtual void Save(IPersistWriter writer)
		{
			// Save type and construct if the instance was created with a different type.
			_PropertyManager.Save(writer);

			// Write properties.
			if (_PropertyManager.ShouldSerialize(writer, 0))
				writer.WriteObject("Value", _Value, typeof(LeafValue));
			// The Parent is not written: it would write the tree again from this leaf without
			// end, and the parent operation sets it when it takes the loaded leaf.
		}

		void IPersistable.Load(IPersistReader reader)
		{
			Load(reader);
		}
		[CLSCompliant(false)]
		protected virtual void Load(IPersistReader reader)
		{
			bool isRead;

			// Deserialize type and construct if the instance was created with a different type.
			_PropertyManager.Load(reader);
			// When bit 1 of Style is clear, a property missing from the input is reset rather than
			// kept; e.g. loading with that bit clear and no "Value" entry leaves _Value null.
			bool resetMissing = ((int)reader.Style & 1) == 0;

			// Read properties.
			isRead = false;
			if (_PropertyManager.ShouldSerialize(reader, 0))
			{
				// The current _Value is passed in as the existing instance, and the result is
				// stored only if the entry was actually read.
				LeafValue value = (LeafValue)reader.ReadObject("Value", _Value, typeof(LeafValue), out isRead);
				if (isRead)
					_Value = _PropertyManager.Set(value, 0);
			}
			if (resetMissing && !isRead)
				_Value = _PropertyManager.Reset<LeafValue>(0, null);

			isRead = false;
			if (_PropertyManager.ShouldSerialize(reader, 1))
			{
				// Parent is read only when the manager says index 1 is serialized; the Save method
				// above does not write it.
				IOperand parent = (IOperand)reader.ReadObject("Parent", Parent, null, out isRead);
				if (isRead)
					Parent = parent;
			}
			if (resetMissing && !isRead)
				Parent = null;
		}

		// _CodeGen_ write PropertyManagerEnd

		#region ILeafOperand Implementation

		// Exposed through IOperand.
		public LeafValue Value { get { return _Value; } set { _Value = _PropertyManager.Set(value, 0); } }

		/// <summary>
		/// Goes through LeafValue's implicit conversion to DataField, so it is null both for a
		/// constant leaf and when Value itself is null.
		/// </summary>
		public DataField DataField { get { return Value; } }

		/// <summary>
		/// Evaluates with no row: a constant leaf returns its fixed value, but a field-bound leaf
		/// reaches LeafValue.GetValue with a null row and throws ArgumentException.
		/// </summary>
		object ILeafOperand.Value { get { return GetValue(null); } }

		#endregion

		#region IOperand Implementation

		/// <summary>
		/// A leaf has no children, so Children is null and the three child-editing methods below
		/// leave the leaf unchanged.
		/// </summary>
		public IOperand[] Children { get { return null; } }

		string IOperand.ID { get { return "Leaf"; } }

		public IOperand Parent { get { return _Parent; } set { _Parent = value; } }

		public T Format<T>(IFormatter<T> formatter)
		{
			// Passes itself as ILeafOperand so the formatter treats it as a leaf.
			return formatter.Format((ILeafOperand)this);
		}

		public void RemoveChild(IOperand operand)
		{
		}

		public void AddChild(IOperand operand)
		{
		}

		public void ReplaceChild(IOperand oldChild, IOperand newChild)
		{
		}

		public bool ContainsDataField(DataField field)
		{
			// Compares by reference with the bound field; a constant leaf has a null field here.
			return field == this.DataField;
		}

		public IList<DataField> GetDataFields()
		{
			// A constant leaf holds no field and returns an empty list.
			List<DataField> fields = new List<DataField>();
			if (this.DataField != null)
			{
				fields.Add(this.DataField);
			}
			return fields;
		}

		/// <summary>
		/// A null result, from a null Value, a DBNull cell or a value that is not IComparable,
		/// becomes default(TOutput); anything else is unboxed to TOutput.
		/// </summary>
		public TOutput GetTypedValue(object dataRow)
		{
			object value = GetValue(dataRow);
			if (value == null)
				return default(TOutput);
			return (TOutput)value;
		}

		public IComparable GetValue(object dataRow)
		{
			if (Value == null)
				return null;
			// LeafValue returns an object; the as-cast turns any value that does not implement
			// IComparable into null.
			return Value.GetValue(dataRow) as IComparable;
		}

		#endregion
		
		#region Misc.

		public override string ToString()
		{
			return Value == null ? string.Empty : Value.ToString();
		}

		void IOperand.UpdateDataFields(DataFieldCollection dataFields)
		{
			// Rebinds to the field with the same ID in the new collection; the cast to TDataField
			// then converts to a new LeafValue through the implicit operator, while a constant
			// leaf keeps its value.
			if (this.DataField != null)
				Value = (TDataField)dataFields[this.DataField.ID];
		}

		#endregion

		// _CodeGen_ write Operator(LeafValue)

		public class LeafValue : IPropertyManagerContainer, IPersistable
		{
			private static readonly string[] _PropertyMap = new string[]
			{
				"FixedValue",
				"DataField"
			};

			/// <summary>
			/// Positions in _PropertyMap: 0 is FixedValue and 1 is DataField.
			/// </summary>
			private PropertyManager _PropertyManager = new PropertyManager(_PropertyMap, new int[]{0, 1});
			private TOutput _FixedValue;
			private TDataField _DataField;

			private PropertyManager.ContainerCollection _GetPropertyManagerContainers()
			{
				// LeafValue has no nested containers, which is why its own methods below stop at
				// this manager.
				return null;
			}

			[CLSCompliant(false)]
			protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				// Save this property manager's state.
				_PropertyManager.SaveState(savedPropertyManagers, level, index);

				// With nothing nested, the set and dirty flags come only from this manager.
				isAnyPropertySet = _PropertyManager.IsAnySet;
				isAnyPropertyDirty = _PropertyManager.IsAnyDirty;
			}
			void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
			}

			[CLSCompliant(false)]
			protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				// Restore this property manager's state.
				_PropertyManager.RestoreFromState(savedPropertyManagers, level, index);
			}
			void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
			}

			protected virtual void ResetDirty()
			{
				// Reset only this property manager's dirty properties.
				_PropertyManager.ResetDirty();
			}
			void IPropertyManagerContainer.ResetDirty()
			{
				ResetDirty();
			}

			protected virtual void MakeSetDirty()
			{
				// Make only this property manager's set properties dirty.
				_PropertyManager.MakeSetDirty();
			}
			void IPropertyManagerContainer.MakeSetDirty()
			{
				MakeSetDirty();
			}

			void IPersistable.Save(IPersistWriter writer)
			{
				Save(writer);
			}
			[CLSCompliant(false)]
			protected virtual void Save(IPersistWriter writer)
			{
				// Save type and construct if the instance was created with a different type.
				_PropertyManager.Save(writer);

				// Write properties.
				writer.WriteGeneric("FixedValue", _FixedValue, typeof(TOutput));
				// These two values are written again by _WriteData under the same names.
				writer.WriteGeneric("DataField", DataField, typeof(TDataField));

				// Save native state.
				_WriteData(writer);
			}

			void IPersistable.Load(IPersistReader reader)
			{
				Load(reader);
			}
			[CLSCompliant(false)]
			protected virtual void Load(IPersistReader reader)
			{
				bool isRead;

				// Deserialize type and construct if the instance was created with a different type.
				_PropertyManager.Load(reader);
				bool resetMissing = ((int)reader.Style & 1) == 0;

				// Read properties.
				isRead = false;
				if (_PropertyManager.ShouldSerialize(reader, 0))
				{
					// The current value is handed to ReadGeneric as the starting value and is
					// replaced only when the entry was read.
					TOutput fixedValue = _FixedValue;
					fixedValue = (TOutput)reader.ReadGeneric("FixedValue", typeof(TOutput), fixedValue, out isRead);
					if (isRead)
						_FixedValue = fixedValue;
				}
				if (resetMissing && !isRead)
					_FixedValue = default(TOutput);

				isRead = false;
				if (_PropertyManager.ShouldSerialize(reader, 1))
				{
					TDataField dataField = DataField;
					dataField = (TDataField)reader.ReadGeneric("DataField", typeof(TDataField), dataField, out isRead);
					if (isRead)
						DataField = dataField;
				}
				if (resetMissing && !isRead)
					DataField = default(TDataField);

				// Restore native state.
				_ReadData(reader);
			}

			#region Properties

			private TOutput FixedValue { get { return _FixedValue; } set { _FixedValue = _PropertyManager.Set(value, 0); } }
			private TDataField DataField { get { return _DataField; } set { _DataField = value; } }

			#endregion

			public virtual object GetValue(object dataRow)
			{
				// With no field bound this is a constant, and dataRow is ignored, so it may be
				// null.
				if (this.DataField == null)
					return this.FixedValue;

				if (dataRow == null)
					throw new ArgumentException("Parameter dataRow cannot be null");

				TDataField dataField = this.DataField;
				object value = dataField.GetValue(dataRow);

				// A missing value and a database null both become null rather than being
				// converted.
				if (value == null || value is DBNull)
					return null;

				// Converts the field's raw value to TOutput; e.g. an int 5 with TOutput double
				// returns 5.0, and a value that cannot be converted makes Convert.ChangeType
				// throw.
				return Convert.ChangeType(value, typeof(TOutput));
			}

			/// <summary>
			/// A null field gives a null LeafValue rather than an empty one, so assigning null to
			/// Value clears it.
			/// </summary>
			public static implicit operator LeafValue(TDataField field)
			{
				if (field != null)
					return new LeafValue { DataField = field };
				return null;
			}
			/// <summary>
			/// Always makes a new constant-valued LeafValue, even for default(TOutput).
			/// </summary>
			public static implicit operator LeafValue(TOutput fixedValue)
			{
				return new LeafValue { FixedValue = fixedValue };
			}
			/// <summary>
			/// Returns FixedValue only; a field-bound LeafValue gives default(TOutput) here unless
			/// a fixed value was also set.
			/// </summary>
			public static implicit operator TOutput(LeafValue valueSource)
			{
				if (valueSource != null)
					return valueSource.FixedValue;
				else
					return default(TOutput);
			}
			/// <summary>
			/// Used by LeafOperand.DataField; a null LeafValue maps to a null field.
			/// </summary>
			public static implicit operator DataField(LeafValue valueSource)
			{
				if (valueSource != null)
					return valueSource.DataField;
				else
					return null;
			}
			
			private void _WriteData(IPersistWriter writer)
			{
				// Runs after the generic writes in Save, so both entries are written a second time
				// with WriteObject.
				writer.WriteObject("FixedValue", FixedValue, typeof(TOutput));
				writer.WriteObject("DataField", DataField, typeof(TDataField));
			}

			private void _ReadData(IPersistReader reader)
			{
				bool isRead;
				// Each entry overwrites the value that Load already read only if it is found;
				// FixedValue goes through the property manager at index 0.
				TOutput value = (TOutput)reader.ReadObject("FixedValue", FixedValue, typeof(TOutput), out isRead);
				if (isRead)
					FixedValue = value;
				TDataField field = (TDataField)reader.ReadObject("DataField", DataField, typeof(TDataField), out isRead);
				if (isRead)
					DataField = field;
			}
			
			public override string ToString()
			{
				// A bound field's text wins; otherwise the constant's own ToString is used, which
				// needs FixedValue to be non-null.
				if (this.DataField != null)
					return this.DataField.ToString();
				return this.FixedValue.ToString();
			}
		}
	}
}
