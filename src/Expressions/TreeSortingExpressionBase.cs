/*
 * Base for sorting expressions built on an untyped operand tree; it holds that tree and handles
 * its persistence and property-manager state. The interface members here forward to protected
 * virtual methods, so an interface call reaches whatever override a subclass supplies. All state
 * tracking goes through propertyData, a manager over the single "Tree" property. Load settles
 * whether the tree comes from the reader, stays as it is or is cleared.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using System;
	using System.IO;
	using SysaVo.WinForms.Internal;

	public abstract class TreeSortingExpressionBase : IPersistable, IPropertyManagerContainer
	{
		#region Class SortingDefaults

		private static class SortingDefaults
		{
			public const int Zero = 0;
		}

		#endregion

		private static readonly string[] propertyTreeNames = new string[]{"Tree"};
		private PropertyManager propertyData = new PropertyManager(propertyTreeNames, new int[1]);

		private IOperand tree = null;

		public IOperand Tree
		{
			get {return this.tree;}
			set {this.tree = value;}
		}

		private PropertyManager.ContainerCollection PropertyManagerContainers
		{
			get {return null;}
		}

		[CLSCompliant(false)]
		protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index,
			bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// Writes the manager's state to the stream and reports back to the caller whether any
			// property is set or dirty.
			this.propertyData.SaveState(savedPropertyManagers, level, index);
			isAnyPropertySet = this.propertyData.IsAnySet;
			isAnyPropertyDirty = this.propertyData.IsAnyDirty;
		}

		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
			out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			this.ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
		}

		[CLSCompliant(false)]
		protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			this.propertyData.RestoreFromState(savedPropertyManagers, level, index);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			this.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
		}

		protected virtual void ResetDirty()
		{
			this.propertyData.ResetDirty();
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			this.ResetDirty();
		}

		protected virtual void MakeSetDirty()
		{
			this.propertyData.MakeSetDirty();
		}

		void IPropertyManagerContainer.MakeSetDirty()
		{
			this.MakeSetDirty();
		}

		void IPersistable.Save(IPersistWriter writer)
		{
			this.Save(writer);
		}

		[CLSCompliant(false)]
		protected virtual void Save(IPersistWriter writer)
		{
			// Property-manager data is written before the tree, and Load reads them back in the
			// same order.
			this.propertyData.Save(writer);
			writer.WriteObject("Tree", this.tree, null);
		}

		void IPersistable.Load(IPersistReader reader)
		{
			this.Load(reader);
		}

		[CLSCompliant(false)]
		protected virtual void Load(IPersistReader reader)
		{
			IOperand loadedTree = null;

			this.propertyData.Load(reader);
			bool isThereNonPreferenceData = (reader.Style & PersistStyle.ApplyProperties) == 0;
			bool ownerOfBinaryStream = false;

			// The tree is read only when ShouldSerialize allows it, and it replaces the current
			// one only when the reader reports ownerOfBinaryStream.
			if (this.propertyData.ShouldSerialize(reader, SortingDefaults.Zero))
			{
				loadedTree = (IOperand) reader.ReadObject("Tree", this.tree, null, out ownerOfBinaryStream);
				if (ownerOfBinaryStream)
					this.tree = loadedTree;
			}

			if (!isThereNonPreferenceData)
				return;

			// When the reader's Style lacks ApplyProperties and no tree came from the stream, the
			// tree is cleared to null rather than kept.
			if (!ownerOfBinaryStream)
				this.tree = null;
		}
	}
}
