/*
 * Measures, in debug builds, how long the transformer spends reading data, transforming fields and
 * items, and filtering, sorting, pivoting and grouping in memory, and writes each time as a
 * verbose trace event. It also holds a set of small integer ordinal constants. Each timed step has
 * a start method and a report method. The start method creates and starts a fresh stopwatch in a
 * static field. The report method stops that stopwatch and traces its elapsed time. A step's start
 * must run before its report, since the report dereferences the field. Grouping differs: its
 * stopwatch can be paused and resumed several times and is reported once as a running total.
 */
namespace SysaVo.WinForms.Data {
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel.Design;
using System.Drawing.Design;
using SysaVo.WinForms.Internal;

	public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer, IDataTransformer, IPersistable, IPropertyManagerContainer {
		/// <summary>
		/// Every method is marked Conditional("DEBUG"), so the compiler drops calls to them
		/// wherever DEBUG is not defined in the calling code, and release builds do no timing work
		/// at all.
		/// </summary>
		internal static class DebugTimers {
			[Conditional("DEBUG")]
			internal static void StartReadDataTimer() {
				// StartNew replaces any earlier stopwatch, so starting the same step twice
				// discards the first measurement instead of adding to it.
				readDataTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportReadDataTime() {
				readDataTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "DataConsumer time for ReadData: {0}", readDataTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartTransformDataFieldsTimer() {
				transformDataFieldsTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportTransformDataFieldsTime() {
				transformDataFieldsTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for TransformDataFields: {0}", transformDataFieldsTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartTransformItemsTimer() {
				transformItemsTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportTransformItemsTime() {
				transformItemsTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for TransformItems: {0}", transformItemsTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartTransformItemRangeTimer() {
				transformItemRangeTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportTransformItemRangeTime() {
				transformItemRangeTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for TransformItemRange: {0}", transformItemRangeTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartInMemoryFilterTimer() {
				inMemoryFilterTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportInMemoryFilterTime() {
				inMemoryFilterTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for in-memory filter: {0}", inMemoryFilterTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartInMemorySortTimer() {
				inMemorySortTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportInMemorySortTime() {
				inMemorySortTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for in-memory sort: {0}", inMemorySortTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartInMemoryPivotingTimer() {
				inMemoryPivotingTimer = Stopwatch.StartNew();
			}
			[Conditional("DEBUG")]
			internal static void ReportInMemoryPivotingTime() {
				inMemoryPivotingTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for in-memory pivoting: {0}", inMemoryPivotingTimer.Elapsed);
			}
			[Conditional("DEBUG")]
			internal static void StartInMemoryGroupingTimer() {
				// Resuming the existing stopwatch lets separate grouping passes add up: running 2
				// ms, stopping, then running another 3 ms leaves 5 ms for the report.
				if (inMemoryGroupingTimer == null)
					inMemoryGroupingTimer = Stopwatch.StartNew();
				else
					inMemoryGroupingTimer.Start();
			}
			[Conditional("DEBUG")]
			internal static void ReportInMemoryGroupingTime() {
				inMemoryGroupingTimer.Stop();
				TraceManager.TraceEvent(TraceEventType.Verbose, "AnalysisDataTransformer time for in-memory grouping: {0}", inMemoryGroupingTimer.Elapsed);
				// Clearing the field makes the next start create a new stopwatch, so the following
				// report counts again from zero.
				inMemoryGroupingTimer = null;
			}
			[Conditional("DEBUG")]
			internal static void StopInMemoryGroupingTimer() {
				// Pauses without tracing or clearing, keeping the elapsed total for a later resume
				// or report.
				inMemoryGroupingTimer.Stop();
			}
			static Stopwatch readDataTimer;
			static Stopwatch transformDataFieldsTimer;
			static Stopwatch transformItemsTimer;
			static Stopwatch transformItemRangeTimer;
			static Stopwatch inMemorySortTimer;
			static Stopwatch inMemoryFilterTimer;
			static Stopwatch inMemoryPivotingTimer;
			static Stopwatch inMemoryGroupingTimer;
		}
		/// <summary>
		/// Named constants whose values equal their suffix numbers, 0 through 10.
		/// </summary>
		static class Ordinals {
			public const int Ordinal0 = 0;
			public const int Ordinal1 = 1;
			public const int Ordinal2 = 2;
			public const int Ordinal3 = 3;
			public const int Ordinal4 = 4;
			public const int Ordinal5 = 5;
			public const int Ordinal6 = 6;
			public const int Ordinal7 = 7;
			public const int Ordinal8 = 8;
			public const int Ordinal9 = 9;
			public const int Ordinal10 = 10;
		}
	}
}
