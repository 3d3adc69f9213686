/*
 * Holds a calendar span as six integer parts, from seconds to years, that can be added to or
 * subtracted from a DateTime, and persists them through a per-instance PropertyManager. The
 * explicit interface members each forward to a private method, which in turn forwards to pm. Save
 * writes pm's state first and then each part by name. Load reads pm's state first, then reads each
 * part only where pm allows it, and resets missing parts to zero unless the reader's style has
 * ApplyProperties set.
 */
using System;
using System.IO;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class DateTimeSpan : IPropertyManagerContainer, IPersistable
	{
		#region Members

		private PropertyManager.ContainerCollection GetPropertyContainers()
		{

			return null;
		}

		/// <summary>
		/// Only pm's binary state is written here, and the flags come back from pm; the six part
		/// fields are written only by Save.
		/// </summary>
		private void SaveState ( BinaryWriter writer, int flags, int cookie,
							bool saveAll, out bool isAnySet, out bool isAnyDirty )
		{

			pm.SaveState ( writer, flags, cookie );

			isAnySet	= pm.IsAnySet;
			isAnyDirty	= pm.IsAnyDirty;

		}

		/// <summary>
		/// Forwards to SaveState, so this call writes pm's state to the binary writer.
		/// </summary>
		void IPropertyManagerContainer.ResolveNestedProperties ( BinaryWriter writer, int flags, int cookie,
							bool saveAll, out bool isAnySet, out bool isAnyDirty )
		{

			SaveState ( writer, flags, cookie, saveAll, out isAnySet,  out isAnyDirty );

		}

		private void RestorePropertyManagers ( BinaryReader reader, int flags, int cookie,
												bool restoreAll )
		{

			pm.RestoreFromState ( reader, flags, cookie );


		}
		
		void IPropertyManagerContainer.RestorePropertyManagers ( BinaryReader reader, int flags, int cookie,
												bool restoreAll )
		{

			RestorePropertyManagers ( reader, flags, cookie, restoreAll );

		}
		
		private void ResetDirty()
		{

			pm.ResetDirty();

		}

		void IPropertyManagerContainer.ResetDirty()
		{

			ResetDirty();

		}

		private void MakeSetDirty()
		{

			pm.MakeSetDirty();

		}

		void IPropertyManagerContainer.MakeSetDirty()
		{

			MakeSetDirty();

		}

		void IPersistable.Save ( IPersistWriter writer )
		{

			Save ( writer );

		}

		private void Save ( IPersistWriter writer )
		{

		
			pm.Save ( writer );


			bool noDefaultValues			= ((writer.Style & PersistStyle.ApplyProperties) != 0);

			writer.Write ( "Seconds", m_Seconds );
			writer.Write ( "Minutes", m_Minutes );
			writer.Write ( "Hours", m_Hours );
			writer.Write ( "Days", m_Days );
			writer.Write ( "Months", m_Months );
			writer.Write ( "Years", m_Years );


		}


		void IPersistable.Load ( IPersistReader reader )
		{

			Load ( reader );

		}

		

		/// <summary>
		/// pm.Load must run before the per-part checks, because ShouldSerialize consults pm for
		/// each index.
		/// </summary>
		private void Load ( IPersistReader reader )
		{

		
			pm.Load ( reader );


			// With ApplyProperties set, a part that is absent keeps its current value; otherwise
			// it is reset to zero.
			bool isSingleItem 		= ((reader.Style & PersistStyle.ApplyProperties) != 0);
			int value;
			bool defined;

			defined = false;
			// defined stays false when pm rejects the index, so the zero reset below also covers
			// parts that pm filtered out.
			if ( pm.ShouldSerialize ( reader, PropertyIndex.SecondsIndex))
			{
				value = 0;
				// The assignment records Read's result, and the field changes only when Read
				// reports that the name was found.
				if ( defined = reader.Read ( "Seconds", ref value ))
					m_Seconds = value;

			}
			// For example, with ApplyProperties unset and no "Seconds" entry in the reader,
			// m_Seconds becomes 0; with ApplyProperties set, it keeps its old value.
			if ( !isSingleItem && !defined )
			{

					m_Seconds				= 0;

			}
			
			
			defined = false;
			if ( pm.ShouldSerialize ( reader, PropertyIndex.MinutesIndex))
			{
				value = 0;
				if ( defined = reader.Read ( "Minutes", ref value ))
					m_Minutes = value;

			}
			if ( !isSingleItem && !defined )
			{

					m_Minutes				= 0;

			}
			
			
			defined = false;
			if ( pm.ShouldSerialize ( reader, PropertyIndex.HoursIndex))
			{
				value = 0;
				if ( defined = reader.Read ( "Hours", ref value ))
					m_Hours = value;

			}
			if ( !isSingleItem && !defined )
			{

					m_Hours				= 0;

			}
			
			
			defined = false;
			if ( pm.ShouldSerialize ( reader, PropertyIndex.DaysIndex))
			{
				value = 0;
				if ( defined = reader.Read ( "Days", ref value ))
					m_Days = value;

			}
			if ( !isSingleItem && !defined )
			{

					m_Days				= 0;

			}
			
			
			defined = false;
			if ( pm.ShouldSerialize ( reader, PropertyIndex.MonthsIndex))
			{
				value = 0;
				if ( defined = reader.Read ( "Months", ref value ))
					m_Months = value;

			}
			if ( !isSingleItem && !defined )
			{

					m_Months				= 0;

			}
			
			
			defined = false;
			if ( pm.ShouldSerialize ( reader, PropertyIndex.YearsIndex))
			{
				value = 0;
				if ( defined = reader.Read ( "Years", ref value ))
					m_Years = value;

			}
			if ( !isSingleItem && !defined )
			{

					m_Years				= 0;

			}


		}
		
		public int Seconds
		{
			
			get { return m_Seconds; }
			
			set { m_Seconds = value; }
		}
		
		public int Minutes
		{
			
			get { return m_Minutes; }
			
			set { m_Minutes = value; }
		}
		
		public int Hours
		{
			
			get { return m_Hours; }
			
			set { m_Hours = value; }
		}
		
		public int Days
		{
			
			get { return m_Days; }
			
			set { m_Days = value; }
		}
		
		public int Months
		{
			
			get { return m_Months; }
			
			set { m_Months = value; }
		}
		
		public int Years
		{
			
			get { return m_Years; }
			
			set { m_Years = value; }
		}

		public bool Empty
		{

			get
			{

				// Every part must be exactly zero, so a span with any negative part is not Empty.
				return Seconds==0 &&
					Minutes==0 &&
					Hours==0 &&
					Days==0 &&
					Months==0 &&
					Years==0;

			}

		}

		/// <summary>
		/// Parts are applied from smallest to largest, and the order matters because AddMonths
		/// clamps the day. For example, 31 January plus Days=1 and Months=1 gives 1 February and
		/// then 1 March. A null or Empty span returns org unchanged, and a result outside
		/// DateTime's range throws from the Add calls.
		/// </summary>
		public static DateTime operator +(DateTime org, DateTimeSpan span)
		{

			if ( span != null && !span.Empty )
			{

				org = org.AddSeconds(span.Seconds);
				org = org.AddMinutes(span.Minutes);
				org = org.AddHours(span.Hours);
				org = org.AddDays(span.Days);
				org = org.AddMonths(span.Months);
				org = org.AddYears(span.Years);

			}

			return org;

		}
		/// <summary>
		/// Uses the same smallest-first order, so it does not always undo the + operator. For
		/// example, 31 March plus Months=1 gives 30 April, and subtracting Months=1 from that gives
		/// 30 March.
		/// </summary>
		public static DateTime operator -(DateTime org, DateTimeSpan span)
		{

			if ( span != null && !span.Empty )
			{

				org = org.AddSeconds(-span.Seconds);
				org = org.AddMinutes(-span.Minutes);
				org = org.AddHours(-span.Hours);
				org = org.AddDays(-span.Days);
				org = org.AddMonths(-span.Months);
				org = org.AddYears(-span.Years);

			}

			return org;

		}
		#endregion
		#region Construction and Destruction

		public DateTimeSpan()
		{

		}
		#endregion

		#region Implementation
        static DateTimeSpan()
        {
            // Names are listed in the same order as the PropertyIndex constants and match the keys
            // used by Save and Load.
            s_AccessibleProperties = new string[]  {
                "Seconds",
                "Minutes",
                "Hours",
                "Days",
                "Months",
                "Years" };

        }
	 	
		static private readonly string[]			s_AccessibleProperties;
		
		/// <summary>
		/// Each constant is a position in s_AccessibleProperties and is passed to ShouldSerialize
		/// in Load.
		/// </summary>
		private static class PropertyIndex
		{
			public const int SecondsIndex				= 0;

			public const int MinutesIndex				= 1;

			public const int HoursIndex				= 2;

			public const int DaysIndex				= 3;

			public const int MonthsIndex				= 4;

			public const int YearsIndex				= 5;
		}
		
		/// <summary>
		/// All parts start at zero, so a new instance is Empty.
		/// </summary>
		int	m_Seconds;
		
		int	m_Minutes;
		
		int	m_Hours;
		
		int	m_Days;
		
		int	m_Months;
		
		int	m_Years;
		/// <summary>
		/// The static constructor has already filled s_AccessibleProperties when this initializer
		/// runs, and all six indices are registered for every instance.
		/// </summary>
		private PropertyManager			pm = new PropertyManager (
												s_AccessibleProperties,
												new int[] {
												
												PropertyIndex.SecondsIndex,
												
												PropertyIndex.MinutesIndex,
												
												PropertyIndex.HoursIndex,
												
												PropertyIndex.DaysIndex,
												
												PropertyIndex.MonthsIndex,
												
												PropertyIndex.YearsIndex });
		#endregion
	}
}
