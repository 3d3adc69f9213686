/*
 * Groups a field's values into consecutive intervals that start at the grouping's origin and take
 * their widths, in order, from an editable list, with lower and upper group titles.
 * GetIntervalStartAscending maps a value to the start of its interval by summing the sizes as
 * doubles. The list is created on first access and watched, so each edit ties new items to this
 * grouping, marks the list as set and raises a change notice. Save and Load handle the titles and
 * the list only under their property-manager flags. Load ends by re-attaching the change handler
 * to whatever list it leaves in place.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public abstract partial class DataField :
		IPersistable, IStringIndexed, IComparer, IStringAmbient, IDataFieldEx, IPropertyManagerContainer
	{
		#region Interval

		public abstract partial class VariableSizeIntervalGrouping<TValue, TSize> : DataField.IntervalGrouping<TValue>, IPropertyManagerContainer
			where TValue : struct, IComparable<TValue>
		{
			#region Properties

			public string LowerGroupTitle
			{
				get { return ascendingTitle ?? Resources.IntervalLowerGroupTitle; }
				set
				{
					// Compares against the stored field, not the resource fallback, so assigning
					// the default text while nothing is stored still counts as a change and marks
					// the title set.
					if (ascendingTitle != value)
					{
						ascendingTitle = propertyManager.Set(value, (int) GroupStates.Initial);
						NotifyChanged();
					}
				}
			}

			public string UpperGroupTitle
			{
				get { return descendingTitle ?? Resources.IntervalUpperGroupTitle; }
				set
				{
					if (descendingTitle != value)
					{
						descendingTitle = propertyManager.Set(value, (int) GroupStates.Active);
						NotifyChanged();
					}
				}
			}

			/// <summary>
			/// Created lazily and subscribed at that moment, so every later edit through this
			/// collection reaches HandleIntervalsChanged.
			/// </summary>
			public Collection<IntervalDefinition<TSize> > Intervals
			{
				get
				{
					if (intervalDefinitions == null)
					{
						intervalDefinitions = new MonitoredCollection<IntervalDefinition<TSize> >();
						intervalDefinitions.CollectionChanged += new ListChangedEventHandler(HandleIntervalsChanged);
					}

					return intervalDefinitions;
				}
			}

			/// <summary>
			/// Within this class only Load assigns it. Save writes it on every call.
			/// </summary>
			protected bool IntervalsReversed
			{
				get { return isSorted; }
				private set { isSorted = value; }
			}

			#endregion

			#region IntervalGrouping Members

			/// <summary>
			/// Walks the intervals from the origin, adding each size to a running start. Origin 0,
			/// sizes 10 and 20, right end open: 15 misses [0,10), matches [10,30) and returns 10.
			/// 35 matches neither and returns 30, the end of the last interval.
			/// </summary>
			protected sealed override TValue GetIntervalStartAscending(TValue value)
			{
				MatchOriginAndIntervalOrderWithSortDirection(SortDirection.Ascending);

				double start = ToNumeric(Origin);
				double numericValue = ToNumeric(value);

				// A value below the origin belongs to no interval, so it maps to MinValue. With
				// the left end open, a value equal to the origin is also excluded.
				if (start > numericValue && OpenEndPoint == EndPoint.Right)
					return MinValue;

				if (start >= numericValue && OpenEndPoint == EndPoint.Left)
					return MinValue;

				// With no list ever created, every value at or past the origin maps to the origin
				// itself.
				if (intervalDefinitions != null)
				{
					foreach (IntervalDefinition<TSize> interval in intervalDefinitions)
					{
						double size = ConvertSizeToDouble(interval.Size);

						if (numericValue >= start && numericValue < start + size && OpenEndPoint == EndPoint.Right)
							return FromNumeric(start);

						// The left-open case uses (start, start+size], so with origin 0 and size
						// 10 the value 10 still maps to 0.
						if (numericValue > start && numericValue <= start + size && OpenEndPoint == EndPoint.Left)
							return FromNumeric(start);

						start += size;
					}
				}

				// Values past every interval share one last group that starts at the summed end.
				return FromNumeric(start);
			}

			[CLSCompliant(false)]
			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);

				propertyManager.Save(writer);

				if (propertyManager.ShouldSerialize(writer, (int) GroupStates.Initial))
					writer.Write("LowerGroupTitle", ascendingTitle);

				if (propertyManager.ShouldSerialize(writer, (int) GroupStates.Active))
					writer.Write("UpperGroupTitle", descendingTitle);

				// Passes the collection and element types so the reader can rebuild the same list
				// type.
				if (propertyManager.ShouldSerialize(writer, (int) GroupStates.Reversed))
					writer.WriteCollection("Intervals", intervalDefinitions, typeof(MonitoredCollection<IntervalDefinition<TSize> >), typeof(IntervalDefinition<TSize>));

				writer.Write("IntervalsReversed", IntervalsReversed);
			}

			[CLSCompliant(false)]
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);

				propertyManager.Load(reader);

				// Unless the reader applies properties, any value not found is reset to its default
				// rather than left as it was.
				bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;
				bool found = false;

				string tmpLowerGroupTitle, tmpUpperGroupTitle;
				MonitoredCollection<IntervalDefinition<TSize> > tmpIntervals;

				if (propertyManager.ShouldSerialize(reader, (int) GroupStates.Initial))
				{
					tmpLowerGroupTitle = null;
					found = reader.Read("LowerGroupTitle", ref tmpLowerGroupTitle);
					if (found)
						this.ascendingTitle = propertyManager.Set(tmpLowerGroupTitle, (int) GroupStates.Initial);
				}

				if (resetMissing && !found)
					ResetLowerGroupTitle();

				// Cleared before each property so a value found for the previous one does not
				// block the reset of this one.
				found = false;

				if (propertyManager.ShouldSerialize(reader, (int) GroupStates.Active))
				{
					tmpUpperGroupTitle = null;
					found = reader.Read("UpperGroupTitle", ref tmpUpperGroupTitle);
					if (found)
						this.descendingTitle = propertyManager.Set(tmpUpperGroupTitle, (int) GroupStates.Active);
				}

				if (resetMissing && !found)
					ResetUpperGroupTitle();

				found = false;

				if (propertyManager.ShouldSerialize(reader, (int) GroupStates.Reversed))
				{
					// Hands over the current list, and the result replaces the field only when the
					// entry was found.
					tmpIntervals = (MonitoredCollection<IntervalDefinition<TSize> >) reader.ReadCollection("Intervals", intervalDefinitions, typeof(MonitoredCollection<IntervalDefinition<TSize> >), typeof(IntervalDefinition<TSize>), out found);
					if (found)
						this.intervalDefinitions = propertyManager.Set(tmpIntervals, (int) GroupStates.Reversed);
				}

				if (resetMissing && !found)
					intervalDefinitions = propertyManager.Reset<MonitoredCollection<IntervalDefinition<TSize> > >((int) GroupStates.Reversed, null);

				found = false;

				// Unlike the other values, this one is guarded by the Finished flag.
				if (propertyManager.ShouldSerialize(reader, (int) GroupStates.Finished))
				{
					bool tmpIntervalsReversed = false;
					found = reader.Read("IntervalsReversed", ref tmpIntervalsReversed);
					if (found)
						IntervalsReversed = tmpIntervalsReversed;
				}

				if (resetMissing && !found)
					IntervalsReversed = false;

				// Must run last, after intervalDefinitions may have been replaced or reset above.
				AttachCollectionHandler(reader);
			}

			#endregion
			#region Private Members

			/// <summary>
			/// Follows the ShouldSerialize/Reset naming pattern that component-model designers find
			/// by reflection for the LowerGroupTitle property.
			/// </summary>
			private bool ShouldSerializeLowerGroupTitle()
			{
				return propertyManager.IsSet((int) GroupStates.Initial);
			}

			[EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetLowerGroupTitle()
			{
				this.ascendingTitle = propertyManager.Reset((int) GroupStates.Initial, Resources.IntervalLowerGroupTitle);
			}

			private bool ShouldSerializeUpperGroupTitle()
			{
				return propertyManager.IsSet((int) GroupStates.Active);
			}

			[EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetUpperGroupTitle()
			{
				this.descendingTitle = propertyManager.Reset((int) GroupStates.Active, Resources.IntervalUpperGroupTitle);
			}

			private void HandleIntervalsChanged(object sender, ListChangedEventArgs e)
			{
				// Ties each newly added interval back to this grouping before listeners are told
				// of the change; the changed list is marked set so that Save writes it.
				if (e.ListChangedType == ListChangedType.ItemAdded)
					intervalDefinitions[e.NewIndex].GroupMembership = this;

				// Runs for every change type, not only additions, so removals and clears also mark
				// the list as set.
				propertyManager.Set((int) GroupStates.Reversed);
				NotifyChanged();
			}

			private void AttachCollectionHandler(IPersistReader reader)
			{
				// The handler is removed first so that a collection kept by the load is not
				// subscribed twice, and the intervals read get their grouping back.
				if (intervalDefinitions != null)
				{
					intervalDefinitions.CollectionChanged -= new ListChangedEventHandler(HandleIntervalsChanged);
					intervalDefinitions.CollectionChanged += new ListChangedEventHandler(HandleIntervalsChanged);
					foreach (IntervalDefinition<TSize> interval in intervalDefinitions)
						interval.GroupMembership = this;
				}
			}

			#endregion
		}
		#endregion
	}
}
