using System;
using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed class CountDataField : NumericDataField
	{
		//
		// public constructors
		//

		public CountDataField()
		{
			this.Type = typeof(int);
			// Assigning null goes through the override below and installs the constant descriptor,
			// so this must follow setting Type.
			this.PropertyDescriptors = null;
			this.DisplayName = Resources.CountDisplayName;
		}


		public override IAggregationMethod AggregationMethod
		{
			get { return NumericDataField.AggregationMethods.Sum; }
			// Any assignment throws, even of Sum itself.
			set { throw new ArgumentException("CountDataField is always SUM"); }
		}


		protected override IAggregationMethod[] DefaultAggregationMethodList
		{
			// Empty, so no other aggregation is offered.
			get { return new IAggregationMethod[0]; }
		}


		protected override bool IsGroupableType
		{
			get { return false; }
		}


		protected override bool IsPivotableType
		{
			get { return false; }
		}


		protected internal override object AggregateGroup(IDataGroup group)
		{
			// Only the constant and indexed descriptors give one per record, so the size of a group
			// of records is the count; a group of groups sums its groups' counts, and any other
			// descriptor falls back to the base aggregation.
			PropertyDescriptor descriptor = this.PropertyDescriptors[0];
			if (!group.ContainsGroups && (descriptor is ConstantPropertyDescriptor || descriptor is AnalysisDataTransformer.IndexedPropertyDescriptor))
				return group.Count;
			return base.AggregateGroup(group);
		}


		protected internal override PropertyDescriptor[] PropertyDescriptors
		{
			get { return base.PropertyDescriptors; }
			set
			{
				if (value == null)
				{
					// A null assignment installs a descriptor returning 1 for every record, so
					// summing a group of 5 records gives 5.
					base.PropertyDescriptors = new PropertyDescriptor[]{new ConstantPropertyDescriptor("_Count", this.Type, 1)};
				}
				else
					base.PropertyDescriptors = value;
			}
		}

		public class ConstantPropertyDescriptor : TypedPropertyDescriptor
		{
			public ConstantPropertyDescriptor(string name, Type type, object value) : base(name, type)
			{
				value_ = value;
			}
	
			public override object GetValue(object component)
			{
				return this.value_;
			}
	
	
			object value_;
		}


	}
}
