using System.Collections.Generic;

namespace SysaVo.WinForms.Data.Expressions
{
    /// <summary>
    /// Implements a basic IOperand&lt;T&gt; interfase and provides methods for an
    /// expression tree walker.
    /// </summary>
    /// <typeparam name="T">A type that operand uses.</typeparam>
	internal sealed partial class DataFieldOperand<T> : DataFieldBase, IOperand<T>
	{
        /// <summary>
        /// Set through IOperand.Parent only; this operand never assigns it itself.
        /// </summary>
        private IOperand parent;

		/// <summary>
		/// Instantiates a new instance of DataFieldOperand&lt;T&gt;.
		/// </summary>
		/// <param name="field">A datafield this operand uses.</param>
		public DataFieldOperand(DataField field) : base(field)
		{
		}

        #region IOperand Members

        /// <summary>
        /// Returns daughter operands.
        /// </summary>
        IOperand[] IOperand.Children
        {
            // A data field operand is always a leaf, so it reports no children. A fresh empty
            // array is built on every call, so callers can't share or change a common instance.
            get { return new IOperand[0]; }
        }

        /// <summary>
        /// Gets/Sets the parent operand.
        /// </summary>
        IOperand IOperand.Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Gets an expression identifier.
        /// </summary>
        string IOperand.ID
        {
            // Every data field operand reports this same fixed ID, whatever field it wraps.
            get { return "first"; }
        }

        /// <summary>
        /// Formats the tree according to specified formatter.
        /// </summary>
        public TResult Format<TResult>(IFormatter<TResult> formatter)
        {
            // Hands itself to the formatter so the formatter's overload for this operand type is
            // chosen.
            return formatter.Format(this);
        }

        /// <summary>
        /// Removes the specified operand from this operand's children.
        /// </summary>
        /// <param name="operand">An operand to be removed.</param>
        public void RemoveChild(IOperand operand)
        {}

        /// <summary>
        /// Adds the specified operand to this operand's children.
        /// </summary>
        /// <param name="operand">An operand to be added.</param>
        public void AddChild(IOperand operand)
        {}

        /// <summary>
        /// Replaces the old operand with new within this operand's childs.
        /// </summary>
        /// <param name="oldOperand">A reference to the operand to be replaced.</param>
        /// <param name="newOperand">A reference to the new operand replacing the old one.</param>
        public void ReplaceChild(IOperand oldOperand, IOperand newOperand)
        {}

        /// <summary>
        /// Identifies whether the current expression contains the specified field within
        /// nodes.
        /// </summary>
        /// <param name="field">A DataField object to search for.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool ContainsDataField(DataField field)
        {
            // Compares with the == operator of DataField, so the match depends on how DataField
            // defines equality.
            return this.Field == field;
        }

        /// <summary>
        /// Gets references to data fields the expression containes.
        /// </summary>
        /// <returns>An array containing references to data fields the expression uses.
        ///   The method returns empty array if doesn't have any fields.
        /// </returns>
        public IList<DataField> GetDataFields()
        {
            List<DataField> arr = new List<DataField>();
            // The list always holds exactly one entry, even when Field is null.
            arr.Add(this.Field);
            return arr;;
        }

        /// <summary>
        /// Updates the data fields after the new data source has been specified.
        /// </summary>
        void IOperand.UpdateDataFields(DataFieldCollection dfc)
        {
            if (Field != null)
            {
                // Re-binds to the field with the same ID in the new collection. A null Field is
                // left as it is.
                Field = dfc[this.Field.ID];
            }
        }

        #endregion
    }
}
