/*
 * Abstract base for a filter condition on one data field. It builds a boolean operand tree lazily,
 * evaluates it against a data row, and persists its DataField and Mandatory settings. Subclasses
 * supply the tree through TreeProtected and attach leaves through AddChildLeaves. Tree rebuilds
 * only while the ConditionChanged flag is set. A PropertyManager tracks DataField at index 0 and
 * Mandatory at index 1. Save, Load and the nested-property methods go through that manager, and
 * through the field itself via GetContainers.
 */
#region Usings

using System;
using System.IO;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

#endregion

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>This class is internal to SysaVo and should not be used externally.</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public abstract class TreeFieldFilteringCondition : ITreeFieldFilteringCondition, IPersistable, IPropertyManagerContainer
	{
		#region __attributes

		private IOperand<bool> _tree;
		private ILeafOperand _leaf;
		private DataField _field;
		/// <summary>
		/// The order of these names fixes the indexes passed to _pm: 0 for DataField and 1 for
		/// Mandatory.
		/// </summary>
		private static readonly string[] _pnames = new string[] { "DataField", "Mandatory" };
		private PropertyManager _pm = new PropertyManager(_pnames, new int[] { 1 });
		/// <summary>
		/// When true, the next read of Tree rebuilds the tree from TreeProtected.
		/// </summary>
		private bool _conditionModified;
		private bool _mandatory;

		#endregion

		#region fields

		private static class ModeFlags { public const int Inactive = 0, Active = 1; }

		#endregion

		#region Construction and Destruction

		protected TreeFieldFilteringCondition()
			: base()
		{
			// Setting the flag makes the first read of Tree build the tree. Mandatory starts true,
			// matching its DefaultValue attribute.
			ConditionChanged = true;
			Mandatory = true;
		}

		public TreeFieldFilteringCondition(DataField field)
			: this()
		{
			this.DataField = field;
		}

		#endregion

		#region Properties

		protected abstract IOperand<bool> TreeProtected { get; }

		protected abstract void AddChildLeaves(IOperand<bool> tree);

		protected bool ConditionChanged
		{
			get { return _conditionModified; }
			set { _conditionModified = value; }
		}

		/// <summary>
		/// The leaf is created from DataField on first access and then cached, so a later DataField
		/// change does not replace it. DataField must be non-null at that first access.
		/// </summary>
		protected ILeafOperand FieldLeaf
		{
			get
			{
				if (_leaf == null)
				{
					_leaf = DataField.CreateLeafOperand();
				}
				return _leaf;
			}
		}

		protected virtual bool ShowAddChildLeaves { get { return true; } }

		#endregion

		#region ITreeFilteringCondition Members

		public IOperand<bool> Tree
		{
			get
			{
				// Within this class only the constructor sets the flag. Subclasses set
				// ConditionChanged to force a rebuild on the next read.
				if (ConditionChanged)
				{
					this._tree = TreeProtected;
					// The flag is cleared before AddChildLeaves runs, so a read of Tree from
					// inside that call returns the new tree without rebuilding.
					ConditionChanged = false;

					if (ShowAddChildLeaves)
						AddChildLeaves(this._tree);
				}

				return this._tree;
			}
		}

		public virtual DataField DataField
		{
			get { return _field; }
			set
			{
				// The value is stored through the property manager at index 0, and the stored
				// result becomes the field.
				_field = _pm.Set<DataField>(value, 0);

				if (_field != null)
					_field.SetDataPathProperty();
			}
		}

		[System.ComponentModel.DefaultValue(true)]
		public bool Mandatory
		{
			get { return _mandatory; }
			set { _mandatory = value; }
		}

		#endregion

		#region IFilteringCondition Members

		public bool Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			// Tree is read twice. The second read returns the cached tree because the first read
			// cleared the flag. Data fields are updated before the row is evaluated.
			Tree.UpdateDataFields(dataFields);
			return Tree.GetTypedValue(dataRow);
		}

		#endregion

		private PropertyManager.ContainerCollection GetContainers()
		{
			// Holds the field at slot 0 so the nested save, restore and dirty operations descend
			// into the field's own property manager.
			return new PropertyManager.ContainerCollection(1) { {_field, 0} };
		}

		#region IPropertyManagerContainer Members

		[CLSCompliant(false)]
		protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level,
			int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// Saves this manager's state at the given level and index. The nested field is then
			// handled at level + 1, index 0.
			this._pm.SaveState(savedPropertyManagers, level, index);

			bool temp;
			// Both outputs start false, and the nested call then updates them by reference.
			isAnyPropertyDirty = temp = false;
			isAnyPropertySet = temp;

			GetContainers().ResolveNestedProperties(ref _pm, savedPropertyManagers, level + 1, 0, reverseOperations,
				ref isAnyPropertySet, ref isAnyPropertyDirty);
		}

		[CLSCompliant(false)]
		protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index,
			bool reverseOperations)
		{
			this._pm.RestoreFromState(savedPropertyManagers, level, index);

			GetContainers().RestorePropertyManagers(ref _pm, savedPropertyManagers, level + 1, 0, reverseOperations);
		}

		protected virtual void ResetDirty()
		{
			GetContainers().ResetDirty(ref _pm);
		}

		protected virtual void MakeSetDirty()
		{
			GetContainers().MakeSetDirty(ref _pm);
		}

		#endregion

		#region IPropertyManagerContainer Members

		/// <summary>This method is internal to SysaVo and should not be used externally.</summary>
		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int level, int index,
			bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			ResolveNestedProperties(writer, level, index, reverseOperations, out isAnyPropertySet,
				out isAnyPropertyDirty);
		}


		/// <summary>This method is internal to SysaVo and should not be used externally.</summary>
		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int level, int index,
			bool reverseOperations)
		{
			RestorePropertyManagers(reader, level, index, reverseOperations);
		}

		/// <summary>This method is internal to SysaVo and should not be used externally.</summary>
		void IPropertyManagerContainer.ResetDirty()
		{
			ResetDirty();
		}

		/// <summary>This method is internal to SysaVo and should not be used externally.</summary>
		void IPropertyManagerContainer.MakeSetDirty()
		{
			MakeSetDirty();
		}

		#endregion

		#region IPersistable Members

		/// <summary>This method is internal to SysaVo and should not be used externally.</summary>
		void IPersistable.Save(IPersistWriter writer)
		{
			Save(writer);
		}

		[CLSCompliant(false)]
		protected virtual void Save(IPersistWriter writer)
		{
			_pm.Save(writer);

			// DataField is written only when the manager marks index 0 for serialization.
			// Mandatory is written every time.
			if (_pm.ShouldSerialize(writer, 0))
				writer.WriteObject("DataField", _field, null);

			writer.Write("Mandatory", this.Mandatory);
		}

		/// <summary>This method is internal to SysaVo and should not be used externally.</summary>
		void IPersistable.Load(IPersistReader reader)
		{
			Load(reader);
		}

		[CLSCompliant(false)]
		protected virtual void Load(IPersistReader reader)
		{
			_pm.Load(reader);
			// True when the reader's style includes ApplyProperties. In that mode, values missing
			// from the stream leave the current settings unchanged.
			bool isdesigner = (((IPersistBase) reader).Style & PersistStyle.ApplyProperties) != 0;
			bool isobjectset = false;

			if (_pm.ShouldSerialize(reader, 0))
			{
				DataField field = (DataField)reader.ReadObject("DataField", _field, null, out isobjectset);
				// Assigns the backing field directly, so the DataField setter's
				// SetDataPathProperty call does not run during loading.
				if (isobjectset)
					this._field = _pm.Set<DataField>(field, 0);
			}
			// Outside designer mode, a missing DataField is reset to null through the manager.
			if (!isdesigner && !isobjectset)
				this._field = _pm.Reset<DataField>(0, null);

			isobjectset = false;
			if (_pm.ShouldSerialize(reader, 1))
			{
				bool mandatory = false;
				isobjectset = reader.Read("Mandatory", ref mandatory);
				if (isobjectset)
					this.Mandatory = mandatory;
			}
			// Outside designer mode, a missing Mandatory value falls back to true.
			if (!isdesigner && !isobjectset)
				this.Mandatory = true;
		}

		#endregion
	}
}
