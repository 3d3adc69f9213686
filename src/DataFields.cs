using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Base class for all types of data fields.
	/// </summary>
	public abstract partial class DataField: IPersistable, IStringIndexed, IComparer, IStringAmbient, Internal.IDataFieldEx, IPropertyManagerContainer
	{
		#region Properties

		/// <summary>
		/// Private ShouldSerialize and Reset pairs are found by name through reflection by the
		/// designer. A property is only written when its slot in propertyManager has been set.
		/// </summary>
		private bool ShouldSerializeVisible() { return propertyManager.IsSet (2); }

		/// <summary>
		/// Resets the Visible property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetVisible() { visible = propertyManager.Reset<bool> (2, true); }

		private bool ShouldSerializeDisplayName() { return propertyManager.IsSet (3); }

		/// <summary>
		/// Resets the DisplayName property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetDisplayName() { displayName = propertyManager.Reset<string>(3, null); }

		private bool ShouldSerializeSortDirection() { return propertyManager.IsSet (5); }

		/// <summary>
		/// Resets the SortDirection property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetSortDirection() { sortDirection = propertyManager.Reset<SortDirection>(5, SortDirection.Ascending); }

		private bool ShouldSerializeIsMeasure() { return propertyManager.IsSet (7); }

		/// <summary>
		/// Resets the IsMeasure property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetIsMeasure() { isMeasure = propertyManager.Reset<bool>(7, DefaultIsMeasure); }

		private bool ShouldSerializeNullUsage() { return propertyManager.IsSet (8); }

		/// <summary>
		/// Resets the NullUsage property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetNullUsage() { nullUsage = propertyManager.Reset<NullUsage>(8, NullUsage.Ignore); }

		private bool ShouldSerializeCanFilterBy() { return propertyManager.IsSet (9); }

		/// <summary>
		/// Resets the CanFilterBy property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetCanFilterBy() { canFilterBy = propertyManager.Reset<bool>(9, true); }

		private bool ShouldSerializeCanGroupBy() { return propertyManager.IsSet (10); }

		/// <summary>
		/// Resets the CanGroupBy property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetCanGroupBy() { canGroupBy = propertyManager.Reset<bool>(10, true); }

		private bool ShouldSerializeCanSortBy() { return propertyManager.IsSet (11); }

		/// <summary>
		/// Resets the CanSortBy property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetCanSortBy() { canSortBy = propertyManager.Reset<bool>(11, true); }

		private bool ShouldSerializeCanPivotBy() { return propertyManager.IsSet (20); }

		/// <summary>
		/// Resets the CanPivotBy property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetCanPivotBy() { canPivotBy = propertyManager.Reset<bool>(20, true); }

		private bool ShouldSerializeReadOnly() { return propertyManager.IsSet (12); }

		/// <summary>
		/// Resets the ReadOnly property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetReadOnly() { readOnly = propertyManager.Reset<bool>(12, false); }

		private bool ShouldSerializeIsKey() { return propertyManager.IsSet (13); }

		/// <summary>
		/// Resets the IsKey property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetIsKey() { isKey = propertyManager.Reset<bool>(13, false); }

		private bool ShouldSerializeCulture() { return propertyManager.IsSet (14); }

		/// <summary>
		/// Resets the Culture property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetCulture() { culture = propertyManager.Reset<CultureInfo>(14, null); }

		private bool ShouldSerializeID() { return propertyManager.IsSet (15); }

		/// <summary>
		/// Resets the ID property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetID() { id = propertyManager.Reset<string>(15, null); }

		/// <summary>
		/// Specifies the aggregation methods that can be referenced by name from other parts of the program.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public IList<IAggregationMethod> AggregationMethodList { get { return aggregationMethods ?? (aggregationMethods = new List<IAggregationMethod> (DefaultAggregationMethodList)); } }

		/// <summary>
		/// Resets the AggregationMethodList property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetAggregationMethodList() { aggregationMethods = null; }

		/// <summary>
		/// Specifies the group memberships that can be referenced by name from other parts of the program.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public IList<IGroupMembership> GroupMembershipList { get { return groupMembership ?? (groupMembership = new GroupMembershipCollection (DefaultGroupMembershipList)); } }

		/// <summary>
		/// The getter builds the list from the defaults on first read, so reading it alone does not
		/// mark slot 17 as set.
		/// </summary>
		private bool ShouldSerializeGroupMembershipList() { return propertyManager.IsSet (17); }

		/// <summary>
		/// Resets the GroupMembershipList property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetGroupMembershipList() { groupMembership = propertyManager.Reset<GroupMembershipCollection>(17, null); }

		private bool ShouldSerializeFormat() { return propertyManager.IsSet (19); }

		/// <summary>
		/// Resets the Format property to its default value.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void ResetFormat() { format = propertyManager.Reset<string>(19, null); }

		private bool GetDefaultIsMeasure() { return DefaultIsMeasure; }

		private CultureInfo GetAmbientCulture()
		{
			// A null Container also fails this test, so a field without a container uses the
			// current thread culture.
			if (!(Container is IStringAmbient))
			{
				return CultureInfo.CurrentCulture;
			}

			return ((IStringAmbient)Container).Culture;
		}

		#endregion

		#region Implementation helpers

		/// <summary>
		/// Convenience method. Calls IAggregationMethod.Aggregate for the group items of the specified group.
		/// </summary>
		/// <typeparam name="T">The type of data source the aggregation method works with.</typeparam>
		/// <param name="group">Group of items to aggregate values of.</param>
		/// <param name="aggregationMethod">Aggregation method to use.</param>
		/// <param name="conversionFunction">Function used to convert the raw value to the data source.</param>
		/// <returns>The result of the aggregation.</returns>
		protected T Aggregate<T>(IDataGroup group, IAggregationMethod<T> aggregationMethod , 
			ConversionFunction<T> conversionFunction)
		{
			T result = default (T);

			IEnumerator<IDataGroupItem> enumerator = ((IEnumerable<IDataGroupItem>)group).GetEnumerator();
			// The enumerator runs one item ahead so the current item is only aggregated once it is
			// known whether another follows. This lets the final call alone pass lastItem as true.
			// With three items the calls get (index 0, false), (1, false), (2, true). A single
			// item gets (0, true).
			if (!enumerator.MoveNext())
			{
				// An empty group never reaches the aggregation method and yields default(T).
				return result;
			}

			int idx = 0;
			IDataGroupItem dgi = enumerator.Current;

			while (enumerator.MoveNext())
			{
				// Each call receives the previous result as its running value. The first call
				// starts from default(T).
				result = AggregateItem(dgi, aggregationMethod, conversionFunction, result, idx, false);
				idx++;
				dgi = enumerator.Current;
			}

			result = AggregateItem(dgi, aggregationMethod, conversionFunction, result, idx, true);
			return result;
		}

		private T AggregateItem<T>(IDataGroupItem item, IAggregationMethod<T> aggregationMethod, 
			ConversionFunction<T> conversionFunction, T value, int index, bool lastItem)
		{
			object objectValue = GetValue(item);

			// Null and DBNull are replaced by NullValue only under NullUsage.AssumeValue. Under
			// any other setting they reach the conversion function unchanged, so it must accept
			// them.
			if ((NullUsage == NullUsage.AssumeValue) &&
				((objectValue == null) || (objectValue == DBNull.Value)))
			{
				objectValue = NullValue;
			}

			T dataSourceValue = conversionFunction( objectValue );
			return aggregationMethod.Aggregate (dataSourceValue, value, index, lastItem);
		}

		#endregion

		static DataField()
		{
			// A single shared Reset instance, created once for the type.
			resetEventArgs = new ListChangedEventArgs(ListChangedType.Reset, 0);
			// The position of each name is the slot number used with propertyManager, such as 2
			// for Visible, 17 for GroupMembershipList and 20 for CanPivotBy. Inserting or
			// reordering names shifts every later slot and breaks the IsSet and Reset calls that
			// use them.
			propertyNames = new string[] { "Type", "DataPath", "Visible", "DisplayName", "ParentField", "SortDirection", "SortingExpression", "IsMeasure", "NullUsage", "CanFilterBy", "CanGroupBy", "CanSortBy", "ReadOnly", "IsKey", "Culture", "ID", "AggregationMethodList", "GroupMembershipList", "DynamicProperties", "Format", "CanPivotBy", "PropertyDescriptorCountInternal" };
		}

		#region Nested class: DataFieldPropertyDescriptor

		internal sealed class DataFieldPropertyDescriptor : TypedPropertyDescriptor
		{
			private DataFieldDelegate accessor;

			public DataFieldPropertyDescriptor(DataFieldDelegate aDelegate, string propertyName, Type aType)
				: base(propertyName, aType)
			{
				SetAccessor(aDelegate);
			}

			public override object GetValue(object instance)
			{
				// The value is read through whatever accessor is set at the time of the call, so
				// replacing it with SetAccessor changes later reads.
				return GetAccessor() (instance);
			}

			public DataFieldDelegate GetAccessor()
			{
				return accessor;
			}

			public void SetAccessor(DataFieldDelegate value)
			{
				accessor = value;
			}
		}
		#endregion

		#region Nested class: DataFieldRenderableItem

		private sealed partial class DataFieldRenderableItem : FormatStringExpander.IRenderableItem
		{
			private string text;
			private DataField owner;

			public DataFieldRenderableItem(DataField aDataField)
			{
				owner = aDataField;
			}

			public void Paint(IGraphicsEx graphics, Font font, Brush brush, PointF origin)
			{
				// Nothing is drawn until text has been assigned.
				if (text != null)
				{
					graphics.DrawString(text, font, brush, origin.X, origin.Y, StringFormat.GenericDefault);
				}
			}

			public SizeF Measure(IGraphicsEx graphics, Font font)
			{
				return text == null ? SizeF.Empty : (SizeF)TextRenderer.MeasureText(text, font);
			}

			private object value;

			/// <summary>
			/// The value shown; it is formatted as the owning field formats its values.
			/// </summary>
			public object Value
			{
				get { return value; }
				set
				{
					this.value = value;
					text = owner.FormatValue(value);
				}
			}
		}
		#endregion

	}

}
