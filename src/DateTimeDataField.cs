/*
 * Defines a data field that holds DateTime values. It turns raw values or the field itself into
 * DateTime expression leaves, and picks a default display format from the content type and
 * precision. Four settings (aggregation method, group membership, content type and precision) are
 * tracked by a PropertyManager, using the slot indexes 0 to 3 in propertyNames. Save, Load and the
 * nested-state methods all read and write these slots in that same order. Group membership must be
 * initialized with the conversion function after any change, which both Load and the ContentType
 * setter do.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// A datafield containing values of DateTime type.
	/// </summary>
	public sealed partial class DateTimeDataField: DataField
		, IPropertyManagerContainer
	{	
		#region DataType and conversion

		public DateTimeDataField()
		{
			// Type is set to plain DateTime, but SupportsDataType also accepts DateTime? because
			// it strips the nullable wrapper first.
			Type = typeof(DateTime);
			// Minute matches the DefaultValue attribute on Precision, so a new field starts at the
			// value the designer treats as default.
			currentPrecision = DateTimePrecision.Minute;
		}
		
		private void InitializeGroupMembership(IPersistReader reader)
		{
			// A field with no group membership is left alone; otherwise the membership is given
			// the nullable converter and this field as its owner.
			if(groupMembership != null)
				groupMembership.Initialize(
					ConvertToNullableDateTime, this );
		}
		
		private DateTime? ConvertToNullableDateTime(object value)
		{
			// Returns null for anything that is not a boxed DateTime, rather than converting it.
			return value as DateTime?;
		}

		#endregion DataType and conversion
	
		#region Expressions

        /// <summary>
        /// Creates <see cref="ILeafOperand">leaf operand</see> wrapping specified value.
        /// </summary>
        /// <param name="value">value to be wrapped</param>
        /// <returns>leaf operand wrapping specified value</returns>
        protected internal override ILeafOperand CreateLeafOperand( object value )
        {
            // Null is rejected before the type checks, because Convert.ChangeType cannot turn null
            // into a DateTime.
            if( value == null )
                throw new ArgumentException( "value cannot be null", "value" );
            
            // A VariableDateTime supplies its own leaf and is returned as is, without being
            // converted to a fixed value.
            if( value is VariableDateTime )
                return (ILeafOperand) ((VariableDateTime) value).GetLeaf( );

            DateTimeLeaf leaf = new DateTimeLeaf( );

            try
            {
                // Convert.ChangeType produces the DateTime, and an explicit conversion then wraps
                // it as the leaf's value.
                leaf.Value =
                    (LeafOperand<DateTime, DateTimeDataField>.LeafValue) (DateTime) Convert.ChangeType( value, typeof(DateTime) );
            }
            catch( Exception exception )
            {
                // Any conversion failure, such as a string that is not a date, is rethrown as an
                // ArgumentException that keeps the original exception as its inner exception.
                throw new ArgumentException( string.Format( "value='{0}' cannot be converted to DateTime", value ), "value", exception );
			}

			return leaf;
		}

        /// <summary>
        /// Creates <see cref="ILeafOperand">leaf operand</see> converting
        /// value of this data field to leaf value.
        /// </summary>
        /// <returns>leaf operand containing converted value of this data field</returns>
        protected internal override ILeafOperand CreateLeafOperand()
        {
            DateTimeLeaf leaf = new DateTimeLeaf( );
            // The leaf wraps the field itself rather than a fixed value, through an explicit
            // conversion from the field to LeafValue.
            leaf.Value = (LeafOperand<DateTime, DateTimeDataField>.LeafValue) this;
            return leaf;
		}
		
		#endregion Expressions

		#region Display

		/// <summary>
		/// Returns the default format (see <see cref="DataField.Format"/>) for values contained in this DataField.
		/// </summary>
		public override string DefaultFormat
		{
			get {
				// Date and Time content choose a format by precision inside their own case. Any
				// other content falls through to the combined date-and-time switch below.
				switch( content )
				{
					case DateTimeContent.Date:
						switch( currentPrecision )
						{
							case DateTimePrecision.Month:
								return "y";
							
							case DateTimePrecision.Year:
								return "yyyy";
						}
						// Day and every finer precision show as a short date when the content is
						// Date only.
						return "d";
						
					case DateTimeContent.Time:
						switch( currentPrecision )
						{
							case DateTimePrecision.Millisecond:
								return "hh:mm:ss.FFFF tt";
							
							case DateTimePrecision.Second: 
								return "T";
							
							case DateTimePrecision.Minute: 
								return "t";
						}
						// Hour, and any coarser precision, shows just the hour with the AM/PM
						// designator.
						return "h tt";
				}

				switch( currentPrecision )
				{
					case DateTimePrecision.Millisecond: 
						// Standard patterns have no millisecond form, so the short date pattern
						// resolved for Culture is joined with a custom time part.
						return ResolveDateTimeFormat( "d", Culture ) + " hh:mm:ss.FFFF tt";
					
					case DateTimePrecision.Second: 
						return "G";
					
					case DateTimePrecision.Minute: 
						return "g";
					
					case DateTimePrecision.Hour:
						return ResolveDateTimeFormat( "d", Culture ) + " h tt";
					
					case DateTimePrecision.Day:
						return "d";
					
					case DateTimePrecision.Month:
						return "y";
				}
			
				// Year precision, and any value not listed above, shows only the four-digit year.
				return "yyyy";
			}
		}

		/// <summary>
		/// Formats provided value according to Format specification.
		/// </summary>
		/// <param name="value">the object to be formatted</param>
		/// <returns>formatted value</returns>
		public override string FormatValue(object value)
		{
			string fmt = Format;
			// A Format may hold several sections separated by semicolons, and only the first
			// section is used. For example, "g;x" becomes "{0:g}". A semicolon at index 0 is not
			// treated as a separator.
			int posColon = fmt.IndexOf(";");

			if (posColon > 0)
				fmt = fmt.Substring(0, posColon);

			// With an empty format the value is printed by its default ToString under Culture.
			if (string.IsNullOrEmpty(fmt))
				fmt = "{0}";
			else
				fmt = string.Format("{{0:{0}}}", fmt);
			// Culture controls both the patterns and the names, so the same value can print
			// differently for each field.
			return string.Format( Culture, fmt, value );
		}

		/// <summary>
		/// Verifies the supplied data type</summary>
		/// <param name="type">Type in question</param>
		/// <returns><b>true</b> if type is supported</returns>
		public static bool SupportsDataType(Type type)
		{
			if(Type.GetTypeCode(DataField.RemoveNullableDecorator(type)) == TypeCode.DateTime)
				return true;
			return false;
		}
		
		[NotifyParentProperty(true)]
		[XmlDescription("DateTimeDataField.ContentType")]
		public DateTimeDataField.DateTimeContent ContentType
		{
			get
			{
				return content;
			}
			set
			{
				// Slot 2 is ContentType, and Set records it as explicitly set.
				content = propertyManager.Set( value, 2 );
				// the group membership list depends on the content type; if the
				// current group membership is no longer in it, the first one is used.
				ResetGroupMembershipList( );
				// After the list is rebuilt for the new content, a membership whose kind is no longer
				// offered falls back to the list's first entry.
				if( groupMembership != null && !GroupMembershipList.Any( g => g.GetType( ) == groupMembership.GetType( ) ) )
				{
					// This assumes the rebuilt list is not empty and that its first entry
					// implements IGroupMembership<DateTime?>.
					groupMembership = (IGroupMembership<DateTime?>) GroupMembershipList[ 0 ];
					// The replacement needs the same converter and owner that
					// InitializeGroupMembership gives after Load.
					groupMembership.Initialize( new ConversionFunction<DateTime?>( ConvertToNullableDateTime ), this );
				}
			}
		}

		[XmlDescription("DateTimeDataField.Precision")]
		[NotifyParentProperty(true)]
		[DefaultValue(DateTimeDataField.DateTimePrecision.Minute)]
		public DateTimeDataField.DateTimePrecision Precision
		{
			get
			{
				return currentPrecision;
			}
			set
			{
				// Slot 3 is Precision. Changing it changes the DefaultFormat result.
				currentPrecision = propertyManager.Set( value, 3 );
			}
		}
		#endregion Display
		#region IPropertyManagerContainer Members

		DateTimeContent content;
		DateTimePrecision currentPrecision;
		private IAggregationMethod<DateTime?> aggregationMethod;
		private IGroupMembership<DateTime?> groupMembership;
		/// <summary>
		/// propertyNames is static, so it is already initialized before this instance field needs
		/// it.
		/// </summary>
		private PropertyManager propertyManager = new PropertyManager( propertyNames, new int[0] );
		/// <summary>
		/// The position of each name is the slot index passed to Set, IsSet and ShouldSerialize
		/// throughout this class.
		/// </summary>
		private static readonly string[] propertyNames = new string[] { "AggregationMethod", "GroupMembership", "ContentType", "Precision" };

		private PropertyManager.ContainerCollection CreateContainerCollection()
		{
			PropertyManager.ContainerCollection containers = new PropertyManager.ContainerCollection( 1 );
			// Only the group membership is a nested container, and it is registered under slot 1
			// to match "GroupMembership". A null or non-container membership is added as null.
			containers.Add( groupMembership as IPropertyManagerContainer, 1 );
			return containers;
		}

		[CLSCompliant(false)]
		protected override void ResolveNestedProperties(
			BinaryWriter savedPropertyManagers,
			int level,
			int index,
			bool reverseOperations,
			out bool isAnyPropertySet,
			out bool isAnyPropertyDirty
			)
		{
			// Our own state is written first at the given level. The base class goes at level+1,
			// index 0, and the children at level+1, index 1. RestorePropertyManagers must read
			// them back in the same order.
			propertyManager.SaveState( savedPropertyManagers, level, index );
			
			base.ResolveNestedProperties(
				savedPropertyManagers,
				level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty );
			
			CreateContainerCollection().ResolveNestedProperties( ref propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty );
		}

		/// <summary>
		/// Restores property managers of this object and its children as well.
		/// </summary>
		[CLSCompliant(false)]
		protected override void RestorePropertyManagers(
			BinaryReader savedPropertyManagers,
			int level,
			int index,
			bool reverseOperations
			)
		{
			propertyManager.RestoreFromState( savedPropertyManagers, level, index );
			
			base.RestorePropertyManagers(
				savedPropertyManagers,
				level + 1, 0, reverseOperations
				);
			// Mirrors the write order of ResolveNestedProperties: first our own state, then the
			// base, then the group membership container.
			CreateContainerCollection().RestorePropertyManagers( ref propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations );
		}

		/// <summary>
		/// Sets the property manager to the clean state.
		/// </summary>
		protected override void ResetDirty()
		{
			base.ResetDirty();
			// The base clears its own state first, then this field's manager and the nested group
			// membership are cleared through the container collection.
			CreateContainerCollection().ResetDirty( ref propertyManager );
		}

		/// <summary>
		/// Marks the property managers to the dirty state.
		/// </summary>
		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			CreateContainerCollection().MakeSetDirty( ref propertyManager );
		}

		[CLSCompliant(false)]
		protected override void Save(SysaVo.WinForms.Internal.IPersistWriter writer)
		{
			base.Save( writer );
			// The manager's own data is written before the values, because Load reads it first to
			// decide which values follow.
			propertyManager.Save( writer );

			// Each value is written only when its slot should be serialized, in slot order 0 to 3,
			// which Load depends on.
			if( propertyManager.ShouldSerialize( writer, 0 ) )
				writer.WriteObject( "AggregationMethod", aggregationMethod, (Type) null );
			if( propertyManager.ShouldSerialize( writer, 1 ) )
				writer.WriteObject( "GroupMembership", groupMembership, (Type) null );
			if( propertyManager.ShouldSerialize( writer, 2 ) )
				writer.WriteEnum( "ContentType", (ulong) content, typeof(DateTimeDataField.DateTimeContent) );
			if( propertyManager.ShouldSerialize( writer, 3 ) )
				writer.WriteEnum( "Precision", (ulong) currentPrecision, typeof(DateTimeDataField.DateTimePrecision) );
		}

		[CLSCompliant(false)]
		protected override void Load(SysaVo.WinForms.Internal.IPersistReader reader)
		{
			bool isSet;
		
			base.Load( reader );
			propertyManager.Load( reader );
			// Without ApplyProperties, a value absent from the stream is reset to its default, so a
			// load fully replaces the previous state. With ApplyProperties, absent values keep their
			// current setting.
			bool resetMissing = ( reader.Style & PersistStyle.ApplyProperties ) == 0;

			isSet = false;
			// Each property is read only when its slot is serialized. isSet is cleared before each
			// one so that a value read earlier cannot stop a later property from being reset.
			if( propertyManager.ShouldSerialize( reader, 0 ) )
			{
				IAggregationMethod<DateTime?> _aggregationMethod = (IAggregationMethod<DateTime?>) reader.ReadObject( "AggregationMethod", aggregationMethod, (Type) null, out isSet );
				if( isSet )
					aggregationMethod = propertyManager.Set( _aggregationMethod, 0 );
			}
			if( resetMissing && !isSet )
				ResetAggregationMethod();

			isSet = false;
			if( propertyManager.ShouldSerialize( reader, 1 ) )
			{
				IGroupMembership<DateTime?> _groupMembership = (IGroupMembership<DateTime?>) reader.ReadObject( "GroupMembership", groupMembership, (Type) null, out isSet );
				if( isSet )
					groupMembership = propertyManager.Set( _groupMembership, 1 );
			}
			if( resetMissing && !isSet )
				ResetGroupMembership();

			isSet = false;
			if( propertyManager.ShouldSerialize( reader, 2 ) )
			{
				DateTimeDataField.DateTimeContent _contentType = (DateTimeDataField.DateTimeContent) reader.ReadEnum( "ContentType", typeof(DateTimeDataField.DateTimeContent), out isSet );
				if( isSet )
					content = propertyManager.Set( _contentType, 2 );
			}
			if( resetMissing && !isSet )
				ResetContentType();

			isSet = false;
			if( propertyManager.ShouldSerialize( reader, 3 ) )
			{
				DateTimeDataField.DateTimePrecision _precision = (DateTimeDataField.DateTimePrecision) reader.ReadEnum( "Precision", typeof(DateTimeDataField.DateTimePrecision), out isSet );
				if( isSet )
					currentPrecision = propertyManager.Set( _precision, 3 );
			}
			if( resetMissing && !isSet )
				ResetPrecision();

			// Runs last so that a membership that was loaded, reset or kept receives the converter
			// and this field as its owner.
			InitializeGroupMembership( reader );
		}
		#endregion
		private bool ShouldSerializeAggregationMethod()
		{
			// True only when slot 0 has been explicitly set on the property manager.
			return ( propertyManager.IsSet( 0 ) );
		}

		protected override IFilteringConditionEditorFactory[] GetDefaultConditionEditorList()
		{
			// A new array is built on each call. It holds ten editors: the six comparisons, plus
			// include and exclude pairs for day of week and week of month.
			return new IFilteringConditionEditorFactory[]
			{
				EditorFactories.Equal,
				EditorFactories.NotEqual,
				EditorFactories.LessThan,
				EditorFactories.LessThanEqual,
				EditorFactories.GreaterThan,
				EditorFactories.GreaterThanEqual,
				EditorFactories.DayOfWeek,
				EditorFactories.NotDayOfWeek,
				EditorFactories.WeekOfMonth,
				EditorFactories.NotWeekOfMonth
			};
		}
	}
}
