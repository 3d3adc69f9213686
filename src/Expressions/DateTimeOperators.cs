/*
 * Unary expression nodes that evaluate one DateTime or TimeSpan operand for a data row and reduce
 * it to a number or a time of day. Each GetTypedValue first asks its Operand for the row's typed
 * value, so any failure there comes before the component is read. OperationID ties each node to an
 * identifier in OperationBase.
 */
using System;
using SysaVo.WinForms.Data;

namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class DateTimeMonthOfYear : UnaryOperation<double, DateTime>
	{
		public DateTimeMonthOfYear()
			: base()
		{

		}

		public DateTimeMonthOfYear(DateTimeDataField field)
			: base(field)
		{

		}

		

		public DateTimeMonthOfYear(IOperand<DateTime> operand)
			: base(operand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.MonthOfYear;
			}
		}

		public override double GetTypedValue(object dataRow)
		{
			DateTime dt = this.Operand.GetTypedValue(dataRow);
			// Month runs 1 through 12 and is widened to double, so January gives 1.0.
			return dt.Month;
		}
	}

	public sealed class DateTimeYear : UnaryOperation<double, DateTime>
	{
		public DateTimeYear()
			: base()
		{

		}

		public DateTimeYear(DateTimeDataField field)
			: base(field)
		{

		}

		public DateTimeYear(IOperand<DateTime> operand)
			: base(operand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.YearOfDate;
			}
		}

		public override double GetTypedValue(object dataRow)
		{
			DateTime dt = this.Operand.GetTypedValue(dataRow);
			return dt.Year;
		}
	}

	public sealed class DateTimeTicks : UnaryOperation<double, DateTime>
	{
		public DateTimeTicks()
			: base()
		{

		}

		public DateTimeTicks(DateTimeDataField field)
			: base(field)
		{

		}

		public DateTimeTicks(IOperand<DateTime> operand)
			: base(operand)
		{
		}

		public override double GetTypedValue(object dataRow)
		{
			DateTime dt = this.Operand.GetTypedValue(dataRow);
			// Ticks become a double: present-day values near 6.3e17 lie between 2^59 and 2^60,
			// where doubles step by 128, so the result is rounded to that step.
			return dt.Ticks;
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.Ticks;
			}
		}
	}

	public sealed class TimeOfDate : UnaryOperation<DateTime, DateTime>
	{
		public TimeOfDate()
			: base()
		{

		}

		public TimeOfDate(DateTimeDataField field)
			: base(field)
		{

		}

		public TimeOfDate(IOperand<DateTime> operand)
			: base(operand)
		{
		}

		public override DateTime GetTypedValue(object dataRow)
		{
			DateTime value = this.Operand.GetTypedValue(dataRow);
			DateTime dateComponent = value.Date;
			// Subtracting midnight's ticks leaves the time since midnight on DateTime.MinValue's
			// day, so 14:30 on any date becomes 14:30 of day one; AddTicks keeps the Kind.
			return value.AddTicks(-dateComponent.Ticks);
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.TimeOfDate;
			}
		}
	}

	public sealed class TimeSpanTicks : UnaryOperation<double, System.TimeSpan>
	{
		public TimeSpanTicks()
			: base()
		{

		}

		public TimeSpanTicks(TimeSpanDataField field)
			: base(field)
		{

		}

		public TimeSpanTicks(IOperand<System.TimeSpan> operand)
			: base(operand)
		{
		}

		public override double GetTypedValue(object dataRow)
		{
			System.TimeSpan dt = this.Operand.GetTypedValue(dataRow);
			return dt.Ticks;
		}

		protected override string OperationID
		{
			get
			{
				// Same identifier as DateTimeTicks; only the operand type tells the two apart.
				return OperationBase.Ticks;
			}
		}
	}
}
