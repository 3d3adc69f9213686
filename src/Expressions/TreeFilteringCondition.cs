/*
 * Filters rows with a boolean operand tree and saves and restores that tree through the
 * persistence and property-manager interfaces. Each explicit interface member forwards to a
 * private method of the same name. All property-manager work goes through propertyData, a manager
 * over the single "Tree" property. Load reads the manager's state first, then decides whether to
 * take a tree from the reader, keep the current one or clear it.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using SysaVo.WinForms.Internal;
	using System;
	using System.IO;

	public sealed class TreeFilteringCondition : ITreeFilteringCondition, IPersistable, IPropertyManagerContainer
	{
		private static readonly string[] propertyTreeNames = new string[]{"Tree"};
		private PropertyManager propertyData = new PropertyManager(propertyTreeNames, new int[1]);

		private IOperand<bool> tree;

		#region Class FilteringDefaults

		private static class FilteringDefaults
		{
			public const int Zero = 0;
		}

		#endregion

		bool IFilteringCondition.Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			// No tree means no condition, so every row passes.
			if (this.tree == null)
				return true;

			// The tree is bound on each call to the collection passed in, before the value for the
			// row is read.
			this.tree.UpdateDataFields(dataFields);
			return this.tree.GetTypedValue(dataRow);
		}

		public IOperand<bool> Tree
		{
			get {return this.tree;}
			set {this.tree = value;}
		}

		private PropertyManager.ContainerCollection PropertyManagerContainers
		{
			get {return null;}
		}

		[CLSCompliant(false)]
		private void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
			out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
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
		private void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			this.propertyData.RestoreFromState(savedPropertyManagers, level, index);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			this.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
		}

		private void ResetDirty()
		{
			this.propertyData.ResetDirty();
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			this.ResetDirty();
		}

		private void MakeSetDirty()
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

		private void Save(IPersistWriter writer)
		{
			this.propertyData.Save(writer);
			writer.WriteObject("Tree", this.tree, null);
		}

		void IPersistable.Load(IPersistReader reader)
		{
			this.Load(reader);
		}

		private void Load(IPersistReader reader)
		{
			IOperand<bool> loadedTree = null;

			this.propertyData.Load(reader);
			// True when the reader's Style lacks the ApplyProperties flag; this case decides below
			// whether a tree not read from the stream is cleared.
			bool isThereNonPreferenceData = (reader.Style & PersistStyle.ApplyProperties) == 0;
			bool ownerOfBinaryStream = false;

			if (this.propertyData.ShouldSerialize(reader, FilteringDefaults.Zero))
			{
				loadedTree = (IOperand<bool>) reader.ReadObject("Tree", this.tree, null, out ownerOfBinaryStream);
				// Only a tree that the reader reports as taken from the stream
				// (ownerOfBinaryStream) replaces the current one; otherwise the current tree stays
				// for now.
				if (ownerOfBinaryStream)
					this.tree = loadedTree;
			}

			if (!isThereNonPreferenceData)
				return;

			// Example: a Style without ApplyProperties and no tree read from the stream leaves
			// tree null; with ApplyProperties, the earlier return keeps the existing tree.
			if (!ownerOfBinaryStream)
				this.tree = null;
		}
	}
}
