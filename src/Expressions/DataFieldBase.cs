/*
 * Keeps one DataField for subclasses; only a subclass can replace it after the constructor stores
 * the first one.
 */
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Expressions
{
	internal abstract class DataFieldBase
	{
		private DataField dataField;
		public DataFieldBase(DataField field)
		{
			dataField = field;
		}
		public DataField Field
		{
			get
			{
				return dataField;
			}
			protected set
			{
				dataField = value;
			}
		}
	}
}
