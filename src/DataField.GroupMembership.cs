namespace SysaVo.WinForms.Data
{
	using System;
	using System.Globalization;
	using System.Drawing.Design;
	using System.ComponentModel.Design.Serialization;
	using System.Xml;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using SysaVo.WinForms.Internal;
	using SysaVo.WinForms.Data.Internal;
	using SysaVo.WinForms.Data.Expressions;
	

    public abstract partial class DataField :
		IPersistable, IStringIndexed, IComparer, IStringAmbient, IDataFieldEx, IPropertyManagerContainer
	{
		#region GroupDefinition

		/// <summary>
		/// Defines a named grouping for an <see cref="IDataField"/>.
		/// For example, might group integers into ranges.
		/// </summary>
		public abstract partial class GroupDefinition
		{
			private FormatStringExpander formatStringExpander;
			private DataFieldCollection dataFields;
			private GroupMembershipBase groupMembership;

			/// <summary>
			/// Creates a group whose title is the expander's template with the group's macros expanded.
			/// </summary>
			protected GroupDefinition(FormatStringExpander formatStringExpander, DataFieldCollection dataFields, GroupMembershipBase groupMembership)
			{
				this.formatStringExpander = formatStringExpander;
				this.dataFields = dataFields;
				this.groupMembership = groupMembership;
			}

			/// <summary>
			/// Tells whether a value falls into this group.
			/// </summary>
			public abstract bool Belongs(object value);

			/// <summary>
			/// The title template of the group.
			/// </summary>
			internal FormatStringExpander FormatStringExpander
			{
				get { return this.formatStringExpander; }
			}

			/// <summary>
			/// The title of the group: its template with each macro expanded by <see cref="ExpandMacro"/>.
			/// </summary>
			public string Title
			{
				get
				{
					if (this.formatStringExpander == null)
						return null;
					return this.formatStringExpander.ExpandToString(ExpandMacro, this.Culture);
				}
			}

			private CultureInfo Culture
			{
				get
				{
					DataField owner = this.groupMembership == null ? null : this.groupMembership.DataField;
					return owner == null ? CultureInfo.CurrentCulture : owner.Culture;
				}
			}

			/// <summary>
			/// Formats a value of the group as its field formats values.
			/// </summary>
			protected string ExpandFormat(object value)
			{
				DataField owner = this.groupMembership == null ? null : this.groupMembership.DataField;
				return owner == null ? Convert.ToString(value, this.Culture) : owner.FormatValue(value);
			}

			/// <summary>
			/// Expands the macros for a string axis label.
			/// </summary>
			/// <param name="renderableItem">Holds the macro expanded text, which is modified.</param>
			/// <param name="token">The macro to evaluate.</param>
			/// <param name="culture">Relevant globalization information.</param>
			protected virtual void ExpandMacro(ref FormatStringExpander.IRenderableItem renderableItem, FormatStringExpander.Token token, CultureInfo culture)
			{
			}

			/// <summary>
			/// Title of the group.
			/// </summary>
			/// <returns>The title.</returns>
			public override string ToString()
			{
				// Title is shown as the group's text wherever the group is turned into a string.
				return this.Title;
			}
		}
		#endregion

		#region IGroupMembership, GroupMembershipBase

		/// <summary>
		/// A way of putting the values of a field into groups.
		/// </summary>
		public interface IGroupMembership
		{
			string Name { get; }

			string Title { get; set; }

			ICollection<string> GetAvailableMacros();

			IComparer GetComparer();

			IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported);

			GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, DataFieldCollection dataFields);
		}

		/// <summary>
		/// A grouping that converts the raw values of its field with a conversion function.
		/// </summary>
		public interface IGroupMembership<T> : IGroupMembership
		{
			void Initialize(ConversionFunction<T> conversionFunction, DataField dataField);
		}

		/// <summary>
		/// Marks a grouping that puts every value into one group.
		/// </summary>
		public interface IConstantGrouping
		{
		}

		/// <summary>
		/// Base of the groupings: name, title, the field grouped, change notification and persistence.
		/// </summary>
		public abstract class GroupMembershipBase : IGroupMembership, IGroupMembershipEx, IPropertyManagerContainer, IPersistable
		{
			private static readonly string[] propertyNames = new string[] { "Name", "Title" };
			private PropertyManager propertyManager = new PropertyManager(propertyNames, 0);
			private string name;
			private string title;
			private DataField dataField;

			/// <summary>
			/// The name of the grouping, as offered to the user.
			/// </summary>
			public string Name
			{
				get { return this.name; }
				set { this.name = value; }
			}

			/// <summary>
			/// The title template of the groups; <see cref="DefaultTitle"/> until set.
			/// </summary>
			public string Title
			{
				get { return this.title ?? DefaultTitle; }
				set
				{
					this.title = this.propertyManager.Set(value, 1);
					NotifyChanged();
				}
			}

			protected virtual string DefaultTitle
			{
				get { return "{Key}"; }
			}

			/// <summary>
			/// The field whose values are grouped.
			/// </summary>
			public DataField DataField
			{
				get { return this.dataField; }
				internal set { this.dataField = value; }
			}

			/// <summary>
			/// Tells the field that its groups have changed.
			/// </summary>
			protected internal void NotifyChanged()
			{
				if (this.dataField != null)
					this.dataField.InvalidateData();
			}

			/// <summary>
			/// Builds the comparison registered under the key (such as "equal" or "lessThan") for the type of the left operand.
			/// </summary>
			protected IOperand<bool> CreateConditionOperand(string operationKey, ILeafOperand left, ILeafOperand right)
			{
				Type inputType = null;
				foreach (Type type in left.GetType().GetInterfaces())
				{
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IOperand<>))
						inputType = type.GetGenericArguments()[0];
				}
				IOperand operation = Expressions.Internal.OperationBuilder.BuildOperation(operationKey, inputType);
				operation.AddChild(left);
				operation.AddChild(right);
				return (IOperand<bool>)operation;
			}

			/// <summary>
			/// The macros a title may hold.
			/// </summary>
			public ICollection<string> GetAvailableMacros()
			{
				return GetMacros();
			}

			protected virtual ICollection<string> GetMacros()
			{
				return new List<string> { "Key" };
			}

			protected virtual IComparer GetComparer()
			{
				return null;
			}

			protected abstract GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields);

			protected abstract IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported);

			/// <summary>
			/// The condition that a value (left) is in the group of the key (right).
			/// </summary>
			protected virtual IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
			{
				return CreateConditionOperand("equal", left, right);
			}

			/// <summary>
			/// The control editing the grouping; the base edits its title.
			/// </summary>
			protected virtual System.Windows.Forms.Control GetInputControlsInternal()
			{
				GroupMembershipUserControl control = new GroupMembershipUserControl();
				control.GroupMembership = this;
				return control;
			}

			IComparer IGroupMembership.GetComparer()
			{
				return GetComparer();
			}

			IGroupingExpression IGroupMembership.GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
			{
				return GetGroupExpression(dataFields, sortDirection, out supported);
			}

			GroupDefinition IGroupMembership.CreateGroupFromValue(object value, SortDirection sortDirection, DataFieldCollection dataFields)
			{
				return CreateGroupFromValue(value, sortDirection, new FormatStringExpander(Title), dataFields);
			}

			System.Windows.Forms.Control IGroupMembershipEx.GetInputControls()
			{
				return GetInputControlsInternal();
			}

			IOperand<bool> IGroupMembershipEx.CreateFilterCondition(ILeafOperand left, ILeafOperand right)
			{
				return CreateFilterConditionInternal(left, right);
			}

			#region Persistence

			[CLSCompliant(false)]
			protected virtual void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				this.propertyManager.SaveState(savedPropertyManagers, level, index);
				isAnyPropertySet = this.propertyManager.IsAnySet;
				isAnyPropertyDirty = this.propertyManager.IsAnyDirty;
			}

			[CLSCompliant(false)]
			protected virtual void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
			}

			protected virtual void ResetDirty()
			{
				this.propertyManager.ResetDirty();
			}

			protected virtual void MakeSetDirty()
			{
				this.propertyManager.MakeSetDirty();
			}

			[CLSCompliant(false)]
			protected virtual void Save(IPersistWriter writer)
			{
				this.propertyManager.Save(writer);
				writer.Write("Name", this.name);
				if (this.propertyManager.ShouldSerialize(writer, 1))
					writer.Write("Title", this.title);
			}

			[CLSCompliant(false)]
			protected virtual void Load(IPersistReader reader)
			{
				this.propertyManager.Load(reader);
				bool full = (reader.Style & PersistStyle.ApplyProperties) == PersistStyle.None;
				bool found = false;
				if (this.propertyManager.ShouldSerialize(reader, 0))
				{
					string value = null;
					found = reader.Read("Name", ref value);
					if (found)
						this.name = value;
				}
				if (full && !found)
					this.name = null;
				found = false;
				if (this.propertyManager.ShouldSerialize(reader, 1))
				{
					string value = null;
					found = reader.Read("Title", ref value);
					if (found)
						this.title = this.propertyManager.Set(value, 1);
				}
				if (full && !found)
					this.title = this.propertyManager.Reset<string>(1, null);
			}

			void IPropertyManagerContainer.ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
			}

			void IPropertyManagerContainer.RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
			}

			void IPropertyManagerContainer.ResetDirty()
			{
				ResetDirty();
			}

			void IPropertyManagerContainer.MakeSetDirty()
			{
				MakeSetDirty();
			}

			void IPersistable.Save(IPersistWriter writer)
			{
				Save(writer);
			}

			void IPersistable.Load(IPersistReader reader)
			{
				Load(reader);
			}

			#endregion
		}

		/// <summary>
		/// A grouping whose values are converted to <typeparamref name="T"/> before they are grouped.
		/// </summary>
		public abstract class GroupMembershipBase<T> : GroupMembershipBase, IGroupMembership<T>
		{
			private ConversionFunction<T> conversionFunction;

			protected ConversionFunction<T> ConversionFunction
			{
				get { return this.conversionFunction; }
			}

			/// <summary>
			/// Binds the grouping to the field it groups and the function converting the field's values.
			/// </summary>
			public void Initialize(ConversionFunction<T> conversionFunction, DataField dataField)
			{
				this.conversionFunction = conversionFunction;
				this.DataField = dataField;
			}
		}

		#endregion

		#region EqualValueGrouping<T>

		/// <summary>
		/// Puts equal values into one group, titled by its key.
		/// </summary>
		public class EqualValueGrouping<T> : GroupMembershipBase<T>, IComparer
		{
			protected override IComparer GetComparer()
			{
				return this;
			}

			/// <summary>
			/// Compares two raw values by their converted values; a missing value is the smallest.
			/// </summary>
			int IComparer.Compare(object x, object y)
			{
				T valueX = this.ConversionFunction(x);
				T valueY = this.ConversionFunction(y);
				if (valueX == null)
					return valueY == null ? 0 : -1;
				if (valueY == null)
					return 1;
				return Comparer<T>.Default.Compare(valueX, valueY);
			}

			protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				return new EqualValueGroupDefinition(value, formatStringExpander, dataFields, this);
			}

			/// <summary>
			/// The field's own values are the group keys.
			/// </summary>
			protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
			{
				TreeGroupingExpression expression = new TreeGroupingExpression();
				expression.Tree = this.DataField.CreateLeafOperand();
				supported = true;
				return expression;
			}

			private sealed class EqualValueGroupDefinition : GroupDefinition
			{
				private readonly object value;
				private readonly EqualValueGrouping<T> grouping;

				public EqualValueGroupDefinition(object value, FormatStringExpander formatStringExpander, DataFieldCollection dataFields, EqualValueGrouping<T> grouping)
					: base(formatStringExpander, dataFields, grouping)
				{
					this.value = value;
					this.grouping = grouping;
				}

				public override bool Belongs(object value)
				{
					return ((IComparer)this.grouping).Compare(this.value, value) == 0;
				}

				protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token token, CultureInfo culture)
				{
					if (token.Value != "Key")
						return;
					T key = this.grouping.ConversionFunction(this.value);
					if (item == null)
						item = new FormatStringExpander.TextItem();
					item.Value = key == null ? Resources.NullGroupTitle : ExpandFormat(key);
				}
			}
		}

		#endregion

		#region ConstantGrouping<T>

		/// <summary>
		/// For a DataField displaying data that have only a few constant values (such as
		/// enumerations), constant grouping can be used.  All values fall into a single group.
		/// </summary>
		[CLSCompliant(false)]
		public class ConstantGrouping<T> : GroupMembershipBase<T>, IPropertyManagerContainer, DataField.IConstantGrouping
		{
			#region PropertyManager

			/// <summary>
			/// Names of the managed properties (none).
			/// </summary>
			private static readonly string[] propertyNames = new string[0];

			/// <summary>
			/// Comparer shared by all instances.
			/// </summary>
			private static ZeroComparer sharedComparer;

			/// <summary>
			/// Property storage.
			/// </summary>
			private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[0]);
			#endregion
			#region Persistence

			/// <summary>
			/// Gets the property manager containers nested in this container.
			/// </summary>
			/// <returns>Always null; there are no nested containers.</returns>
			private PropertyManager.ContainerCollection GetPropertyManagerContainers()
			{
				return null;
			}

			/// <summary>
			/// Saves the state of the nested property managers.
			/// </summary>
			[CLSCompliant(false)]
			protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				// Own state is saved at the given level and index before the base saves at level +
				// 1, index 0; RestorePropertyManagers must read in this same order.
				this.propertyManager.SaveState(savedPropertyManagers, level, index);

				base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

				// Combined after the base call, because the base assigns both out parameters.
				isAnyPropertySet = isAnyPropertySet || this.propertyManager.IsAnySet;
				isAnyPropertyDirty = isAnyPropertyDirty || this.propertyManager.IsAnyDirty;
			}

			/// <summary>
			/// Restores just the nested property managers from a snapshot taken in
			/// ResolveProperties.
			/// </summary>
			[CLSCompliant(false)]
			protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				// Mirrors ResolveNestedProperties: this level first, then the base at level + 1,
				// index 0, or the snapshot is read out of step.
				this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);

				base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
			}

			/// <summary>
			/// Resets all properties to a non-dirty state.
			/// </summary>
			protected override void ResetDirty()
			{
				// Base state is reset first, then this level, the same order as MakeSetDirty.
				base.ResetDirty();
				this.propertyManager.ResetDirty();
			}

			/// <summary>
			/// Sets all properties (and nested properties) to a dirty state.
			/// </summary>
			protected override void MakeSetDirty()
			{
				base.MakeSetDirty();
				this.propertyManager.MakeSetDirty();
			}

			/// <summary>
			/// Saves the state of this grouping.
			/// </summary>
			/// <param name="writer">Where the contents will be placed.</param>
			[CLSCompliant(false)]
			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);

				// Only the base state and the empty property manager are written; this grouping
				// has no fields of its own to persist.
				this.propertyManager.Save(writer);
			}

			/// <summary>
			/// Restores the state of this grouping.
			/// </summary>
			/// <param name="reader"></param>
			[CLSCompliant(false)]
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);

				// Read in the same order Save writes: base first, then the property manager.
				this.propertyManager.Load(reader);
			}
			#endregion

			/// <summary>
			/// <para>Yields the group expression for this DataField.</para>
			/// <para>For a constant grouping, this means putting everything into a
			/// single group.</para>
			/// </summary>
			/// <param name="dataFields">The DataFieldCollection that owns this DataField.</param>
			/// <param name="sortDirection">Whether the groups for this DataField
			/// should be sorted in ascending or descending order.</param>
			/// <param name="supported">Receives whether the group expression is supported;
			/// always true.</param>
			protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField>
				dataFields, SortDirection sortDirection, out bool supported)
			{
				TreeGroupingExpression expression = new TreeGroupingExpression();
				StringLeaf leaf = new StringLeaf();
				// Every value maps to the same constant leaf, so the expression yields one group
				// with the shared "all" title.
				leaf.Value = (LeafOperand<string, StringDataField>.LeafValue)Resources.AllGroupTitle;
				expression.Tree = leaf;
				supported = true;
				return expression;
			}

			/// <summary>
			/// <para>Creates a GroupDefinition appropriate for this DataField.  This will usually be
			/// associated with a particular data type, such as integers or strings.</para>
			/// </summary>
			/// <remarks><para>Implementations only need to handle values for datatypes appropriate
			/// for this type of group.  The specified groupTitle indicates the value.</para></remarks>
			/// <param name="value">Value to be converted into a GroupDefinition.</param>
			/// <param name="sortDirection">Which direction groups should be sorted.</param>
			/// <param name="formatStringExpander">Helper class that will expand the
			/// macros in the XML axis label definition {AxisLabel.Xml}.</param>
			/// <param name="dataFields">DataFields in the drawing's datasource.</param>
			/// <returns>GroupDefinition appropriate for the datatype.</returns>
			protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection,
				FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				// The XML is parsed before cloning so the copy carries the parsed form, and the
				// group owns a copy that later edits to the shared expander do not reach.
				formatStringExpander.ParseXmlIfNeeded();
				formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
				return new AlwaysMatchingGroup(formatStringExpander, dataFields, this);
			}

			#region AlwaysMatchingGroup
			private class AlwaysMatchingGroup : GroupDefinition
			{
				public AlwaysMatchingGroup(FormatStringExpander formatStringExpander, DataFieldCollection dataFields, GroupMembershipBase groupMembership) : base(formatStringExpander, dataFields, groupMembership)
				{
				}

				public override bool Belongs(object value)
				{
					// Accepts every value, including null, so no value is left outside the single
					// group.
					return true;
				}
			}

			#endregion
			#region ZeroComparer
			private sealed class ZeroComparer : IComparer
			{
				public int Compare(object x, object y)
				{
					// Every pair compares equal, so sorting never reorders groups; with a single
					// group, order has no effect.
					return 0;
				}
			}

			#endregion

			/// <summary>
			/// Gets an appropriate comparer to compare the groups.
			/// </summary>
			/// <returns>Shared comparer that treats all groups as equal.</returns>
			protected override IComparer GetComparer()
			{
				// Lazily created and shared by all instances of the same T. Two threads may each
				// create one, which is harmless since the comparer holds no state.
				return sharedComparer ?? (sharedComparer = new ZeroComparer());
			}

			/// <summary>
			/// Describes the style of intervals defined by this grouping, for use in legends.
			/// </summary>
			protected override string DefaultTitle
			{
				get
				{
					return Resources.ConstantGroupingDefaultTitle;
				}
			}
		}


		#endregion

		#region EqualKeyGrouping<TKey,TValue>

		/// <summary>
		/// Groups values by a key derived from each value; values with equal keys
		/// share a group.
		/// </summary>
		public abstract class EqualKeyGrouping<TKey, TValue> : GroupMembershipBase<TValue?>, IPropertyManagerContainer, IComparer
			where TKey : struct, IComparable<TKey>
			where TValue : struct, IComparable<TValue>
		{
			#region PropertyManager

			/// <summary>
			/// Names of the managed properties.
			/// </summary>
			private static readonly string[] propertyNames = new string[] { "StringExpander" };

			/// <summary>
			/// Expands title strings.
			/// </summary>
			private FormatStringExpander expander;

			/// <summary>
			/// Property storage.
			/// </summary>
			private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[1]);
			#endregion
			#region Persistence

			/// <summary>
			/// Gets the property manager containers nested in this container.
			/// </summary>
			/// <returns>Always null; there are no nested containers.</returns>
			private PropertyManager.ContainerCollection GetPropertyManagerContainers()
			{
				return null;
			}

			/// <summary>
			/// Saves the state of the nested property managers.
			/// </summary>
			[CLSCompliant(false)]
			protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				// Same ordering as ConstantGrouping: this level first, then the base one level
				// deeper; the restore below depends on it.
				this.propertyManager.SaveState(savedPropertyManagers, level, index);

				base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

				isAnyPropertySet = isAnyPropertySet || this.propertyManager.IsAnySet;
				isAnyPropertyDirty = isAnyPropertyDirty || this.propertyManager.IsAnyDirty;
			}

			/// <summary>
			/// Restores just the nested property managers from a snapshot taken in
			/// ResolveProperties.
			/// </summary>
			[CLSCompliant(false)]
			protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				// Must read in the order ResolveNestedProperties wrote.
				this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);

				base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
			}

			/// <summary>
			/// Resets all properties to a non-dirty state.
			/// </summary>
			protected override void ResetDirty()
			{
				base.ResetDirty();
				this.propertyManager.ResetDirty();
			}

			/// <summary>
			/// Sets all properties (and nested properties) to a dirty state.
			/// </summary>
			protected override void MakeSetDirty()
			{
				base.MakeSetDirty();
				this.propertyManager.MakeSetDirty();
			}

			/// <summary>
			/// Saves the state of this grouping.
			/// </summary>
			/// <param name="writer">Where the contents will be placed.</param>
			[CLSCompliant(false)]
			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);

				this.propertyManager.Save(writer);
				// Written after the property manager state, under the same name Load reads back.
				writer.WriteObject("StringExpander", this.StringExpander, typeof(FormatStringExpander));
			}

			/// <summary>
			/// Restores the state of this grouping.
			/// </summary>
			/// <param name="reader"></param>
			[CLSCompliant(false)]
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);

				// Loaded before the expander is read, because ShouldSerialize below consults it.
				this.propertyManager.Load(reader);
				{
					PersistStyle style = reader.Style;
					// Full means the ApplyProperties flag is not set in the reader's style.
					bool persistFull = (style & PersistStyle.ApplyProperties) == PersistStyle.None;
					bool persisted = false;
					// The expander is read only when the property manager reports it as stored;
					// otherwise persisted stays false.
					if (this.propertyManager.ShouldSerialize(reader, DefaultValues.Zero))
					{
						FormatStringExpander stringExpander = (FormatStringExpander)reader.ReadObject("StringExpander", this.StringExpander, typeof(FormatStringExpander), out persisted);
						if (persisted)
						{
							this.StringExpander = stringExpander;
						}
					}

					// In a full load, an expander not found in the stream is cleared to null so no
					// value survives from before the load; an ApplyProperties load keeps the
					// current expander.
					if (persistFull && !persisted)
					{
						this.StringExpander = null;
					}
				}
			}
			#endregion

			#region StringExpander

			/// <summary>
			/// Expands title strings.
			/// </summary>
			public FormatStringExpander StringExpander
			{
				get
				{
					return this.expander;
				}

				set
				{
					this.expander = value;
				}
			}

			private static class DefaultValues
			{
				public const int Zero = 0;
			}
			#endregion

			/// <summary>
			/// Converts a value into its key.
			/// </summary>
			/// <param name="value">Value to convert.</param>
			/// <returns>The key for the value.</returns>
			protected abstract TKey? GetKeyFromValue(TValue value);

			/// <summary>
			/// Makes the correct group definition given a key value for this kind of grouping.
			/// This key will be one for equality testing.
			/// </summary>
			/// <param name="key">Key value to convert.</param>
			/// <param name="sortDirection">Whether the groups for this DataField
			/// should be sorted in ascending or descending order.</param>
			/// <param name="formatStringExpander">Helper class that will expand the
			/// macros in the XML axis label definition {AxisLabel.Xml}.</param>
			/// <param name="dataFields">DataFields in the drawing's datasource.</param>
			/// <returns>New GroupDefinition specific to the kind of grouping.</returns>
			protected abstract GroupDefinition CreateGroupFromKey(TKey? key, SortDirection sortDirection,
				FormatStringExpander formatStringExpander, DataFieldCollection dataFields);

			/// <summary>
			/// <para>Creates a GroupDefinition appropriate for this DataField.  This will usually be
			/// associated with a particular data type, such as integers or strings.</para>
			/// </summary>
			/// <remarks><para>Implementations only need to handle values for datatypes appropriate
			/// for this type of group.  The specified groupTitle indicates the value.</para></remarks>
			/// <param name="value">Value to be converted into a GroupDefinition.</param>
			/// <param name="sortDirection">Which direction groups should be sorted.</param>
			/// <param name="formatStringExpander">Helper class that will expand the
			/// macros in the XML axis label definition {AxisLabel.Xml}.</param>
			/// <param name="dataFields">DataFields in the drawing's datasource.</param>
			/// <returns>GroupDefinition appropriate for the datatype.</returns>
			protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection,
				FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				// Overload resolution: value is typed object, so this calls the object overload
				// below (null/DBNull handling and conversion), not the abstract TValue overload;
				// the key may be null for missing values.
				TKey? key = GetKeyFromValue(value);
				return CreateGroupFromKey(key, sortDirection, formatStringExpander, dataFields);
			}

			/// <summary>
			/// Creates a string of the form "Left == Right" for this kind of grouping.
			/// </summary>
			/// <param name="left">Left operand.</param>
			/// <param name="right">Right operand.</param>
			/// <returns>String containing the left and right operands with the appropriate
			/// relational operator.</returns>
			protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
			{
				// The right operand's value is reduced to its key before the condition is built,
				// so the filter tests key equality rather than raw value equality, matching how
				// values were grouped.
				return this.CreateConditionOperand("equal", left, this.DataField.CreateLeafOperand(GetKeyFromValue(right.Value)));
			}

			/// <summary>
			/// Convenience function to convert from a value to the key type.
			/// </summary>
			/// <param name="value">Value to convert.</param>
			/// <returns>Value after conversion from Object type to the key type.</returns>
			protected internal TKey? GetKeyFromValue(object value)
			{
				TValue? convertedValue = null;
				// Missing values have no key.
				if (value == null || value is DBNull)
				{
					return null;
				}

				convertedValue = this.ConversionFunction(value);
				if (convertedValue.HasValue)
				{
					// Binds to the abstract TValue overload, so the derived class decides how a
					// converted value maps to a key.
					return GetKeyFromValue(convertedValue.Value);
				}

				// Fallback when ConversionFunction yields no value: the raw value is converted
				// straight to the key type. Convert.ChangeType throws InvalidCastException or
				// FormatException when the value cannot be converted, and the result is never null
				// here.
				return (TKey?)Convert.ChangeType(value, typeof(TKey));
			}

			/// <summary>
			/// Compares two nullable keys.
			/// </summary>
			/// <param name="x">First value.</param>
			/// <param name="y">Second value.</param>
			/// <returns>-1 if x smaller, 0 for equality, 1 otherwise; a missing key is smallest.</returns>
			protected internal static int Compare(TKey? x, TKey? y)
			{
				if (!x.HasValue)
				{
					// Example: Compare(null, 5) is -1 and Compare(null, null) is 0, so all missing
					// values fall into one group placed before every real key.
					return y.HasValue ? -1 : 0;
				}

				// A null y with a present x returns 1, matching the rule that a missing key sorts
				// first; two missing keys compare equal.
				return !y.HasValue ? 1 : Compare(x.Value, y.Value);
			}

			/// <summary>
			/// Compares two keys.
			/// </summary>
			/// <param name="x">First value.</param>
			/// <param name="y">Second value.</param>
			/// <returns>-1 if x smaller, 0 for equality, 1 otherwise.</returns>
			protected internal static int Compare(TKey x, TKey y)
			{
				return x.CompareTo(y);
			}

			/// <summary>
			/// Gets an appropriate comparer to compare the groups.
			/// </summary>
			/// <returns>This grouping, which compares values by their keys.</returns>
			protected override IComparer GetComparer()
			{
				// The grouping itself is the comparer, so group order follows key order through
				// CompareObjects.
				return this;
			}

			int IComparer.Compare(object x, object y)
			{
				return this.CompareObjects(x, y);
			}

			/// <summary>
			/// Compares two values by their keys.
			/// </summary>
			/// <param name="x">First value.</param>
			/// <param name="y">Second value.</param>
			/// <returns>-1 if x smaller, 0 for equality, 1 otherwise.</returns>
			protected virtual int CompareObjects(object x, object y)
			{
				// Both values are reduced to keys first, so values with equal keys compare as 0,
				// and any conversion exception from GetKeyFromValue propagates out of the sort.
				TKey? keyX = this.GetKeyFromValue(x);
				TKey? keyY = this.GetKeyFromValue(y);
				return Compare(keyX, keyY);
			}
		}
		#endregion

	}
}
