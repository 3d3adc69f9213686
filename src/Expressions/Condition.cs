using System;

using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions.Internal;

namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Base class for conditional expressions that choose between two operands.
	/// </summary>
	public abstract class Condition<T> : OperationBase, IPropertyManagerContainer, IOperand<T>, IOperand where T : IComparable
	{
        /// <summary>
        /// Names of the three persisted properties; their order matches the slot numbers below, so
        /// slot N refers to the Nth name.
        /// </summary>
        private static readonly string[] s_DefinedProps = new string[] {
                    "TestCondition",
                    "TrueExpression",
                    "FalseExpression"
                };

        /// <summary>
        /// Slot indexes shared by the property manager and Load; changing a value desynchronizes
        /// saved state from the names.
        /// </summary>
        private static class OperandSlot
        {
            public const int TestConditionSlot = 0;
            public const int TrueExpressionSlot = 1;
            public const int FalseExpressionSlot = 2;
        }

        PropertyManager m_PropertyManager =
            new PropertyManager(s_DefinedProps, OperandSlot.TestConditionSlot, OperandSlot.TrueExpressionSlot, OperandSlot.FalseExpressionSlot);

        /// <summary>
        /// A condition holds no nested property-manager containers of its own, so there are no
        /// child containers to report.
        /// </summary>
        private PropertyManager.ContainerCollection GetChildContainers()
        {
            return null;
        }

        [System.CLSCompliant(false)]
        protected override void ResolveNestedProperties(
            System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
            out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // This level's state is written before the base call, which then writes one level
            // deeper starting at index 0; restore must read in the same order.
            m_PropertyManager.SaveState(savedPropertyManagers, level, index);

            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations,
                out isAnyPropertySet, out isAnyPropertyDirty);

            // The flags from the base are OR-ed with this level's, so either level being set or
            // dirty reports true.
            isAnyPropertySet |= m_PropertyManager.IsAnySet;
            isAnyPropertyDirty |= m_PropertyManager.IsAnyDirty;
        }

        [System.CLSCompliant(false)]
        protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level,
            int index, bool reverseOperations)
        {
            // Reads this level first and then the base at level + 1, mirroring the write order in
            // ResolveNestedProperties.
            m_PropertyManager.RestoreFromState(savedPropertyManagers, level, index);

            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        protected override void ResetDirty()
        {
            base.ResetDirty();
            m_PropertyManager.ResetDirty();
        }

        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();
            m_PropertyManager.MakeSetDirty();
        }

        [System.CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            base.Save(writer);

            m_PropertyManager.Save(writer);

            IOperand<bool> testCondition = m_TestCondition;
            IOperand<T> trueExpression = m_TrueExpression;
            IOperand<T> falseExpression = m_FalseExpression;

            PersistStyle style = writer.Style;

            // Operands are written under the same names Load reads; renaming one breaks loading of
            // previously saved data.
            writer.WriteObject("TestCondition", testCondition, null);
            writer.WriteObject("TrueExpression", trueExpression, null);
            writer.WriteObject("FalseExpression", falseExpression, null);
        }

        [System.CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            // When the reader style lacks ReadWrite, every operand not read from the stream is
            // cleared to null instead of keeping its current value.
            bool readingFromProps = (reader.Style & PersistStyle.ApplyProperties) == 0;

            base.Load(reader);

            bool set;

            m_PropertyManager.Load(reader);

            // The flag is reset before each operand so a value read for the previous operand
            // cannot keep this one from being cleared.
            set = false;
            if (m_PropertyManager.ShouldSerialize(reader, OperandSlot.TestConditionSlot))
            {
                // The current value is passed in and only replaced when the reader reports it was
                // set.
                IOperand<bool> testCondition = (IOperand<bool>)reader.ReadObject("TestCondition", TestCondition, null, out set);
                if (set)
                {
                    TestCondition = testCondition;
                }
            }
            if (readingFromProps && !set)
            {
                TestCondition = null;
            }

            set = false;
            if (m_PropertyManager.ShouldSerialize(reader, OperandSlot.TrueExpressionSlot))
            {
                IOperand<T> trueExpression = (IOperand<T>)reader.ReadObject("TrueExpression", TrueExpression, null, out set);
                if (set)
                {
                    TrueExpression = trueExpression;
                }
            }
            if (readingFromProps && !set)
            {
                TrueExpression = null;
            }

            set = false;
            if (m_PropertyManager.ShouldSerialize(reader, OperandSlot.FalseExpressionSlot))
            {
                IOperand<T> falseExpression = (IOperand<T>)reader.ReadObject("FalseExpression", FalseExpression, null, out set);
                if (set)
                {
                    FalseExpression = falseExpression;
                }
            }
            if (readingFromProps && !set)
            {
                FalseExpression = null;
            }
        }

        IOperand<bool> m_TestCondition;
		/// <summary>
		/// Gets or sets the first operand to the conditional expression.
		/// </summary>
		/// <value>An <see cref="IOperand&lt;Boolean&gt;" /> to evaluate.</value>
		public IOperand<bool> TestCondition
		{
			get { return m_TestCondition; }

			set
			{
				// The setter adopts the operand by setting its Parent; null is stored without any
				// parent update.
				m_TestCondition = value;
				if (m_TestCondition != null)
				{
					m_TestCondition.Parent = this;
				}
			}
		}
		
		private IOperand<T> m_TrueExpression;
		/// <summary>
		/// Gets or sets the second operand to the conditional expression.
		/// </summary>
		/// <value>An <see cref="IOperand&lt;T&gt;" /> to evaluate if the condition is true.</value>
		public IOperand<T> TrueExpression
		{
			get { return m_TrueExpression; }

			set
			{
				m_TrueExpression = value;
				if (m_TrueExpression != null)
				{
					m_TrueExpression.Parent = this;
				}
    		}
		}
		
		private IOperand<T> m_FalseExpression;
		/// <summary>
		/// Gets or sets the third operand to the conditional expression.
		/// </summary>
		/// <value>An <see cref="IOperand&lt;T&gt;" /> to evaluate if the condition is false.</value>
		public IOperand<T> FalseExpression
		{
			get { return m_FalseExpression; }

			set
			{
				m_FalseExpression = value;
				if (m_FalseExpression != null)
				{
					m_FalseExpression.Parent = this;
				}
			}
		}

		protected override string OperationID { get { return OperationBase.Condition; } }

		public override IOperand[] Children
		{
			get
			{
				// Always returns three entries in slot order, and unassigned operands appear as
				// null entries.
				return new IOperand[]{TestCondition, TrueExpression, FalseExpression};
			}
		}

        /// <summary>
        /// Used to format the object for display as a Query.
        /// </summary>
		///  <typeparam name="TFormat">Type of the Formatter object passed in. Used to determine the 
		/// proper design method and return type.</typeparam>
		///  <param name="formatter">The <see cref="IFormatter" /> object used to format the query.</param>
        /// <returns>The formatted value for display.</returns>
        public override TFormat Format<TFormat>(IFormatter<TFormat> formatter)
		{
			return formatter.Format<T>(this);
		}

		/// <summary>
		/// Returns an object for a BoundControl.
		/// </summary>
		/// <param name="dataRow">The <see cref="System.Object" /> the values are taken from.</param>
		/// <returns>An <see cref="System.Object" /> whose type depends upon the derived type.</returns>
		public override IComparable GetValue(object dataRow)
		{
			// Boxes the typed result; T is constrained to IComparable, so the cast holds for any
			// non-null result.
			return (IComparable) GetTypedValue(dataRow);
		}

		public T GetTypedValue(object dataRow)
		{
			// Only the selected branch is evaluated; TestCondition and the chosen branch must be
			// non-null or this throws.
			if (TestCondition.GetTypedValue(dataRow))
			{
				return TrueExpression.GetTypedValue(dataRow);
			}
			else
			{
				return FalseExpression.GetTypedValue(dataRow);
			}
		}

		public override void RemoveChild(IOperand child)
		{
			// Clears the field directly, so the removed child's Parent is left unchanged; only the
			// first matching slot is cleared.
			if (child.Equals(m_TestCondition))
			{
				m_TestCondition = null;
				return;
			}
			if (child.Equals(m_TrueExpression))
			{
				m_TrueExpression = null;
				return;
			}
			if (child.Equals(m_FalseExpression))
			{
				m_FalseExpression = null;
				return;
			}
		}

		/// <summary>
		/// Adds a child operand to the expression.
		/// </summary>
		/// <param name="child">The <see cref="IOperand" /> to add.</param>
		public override void AddChild(IOperand child)
		{
			// Fills the first empty slot in order test, true, false; once all three are set the
			// child is ignored. The cast throws if the child's type does not fit that slot.
			if (m_TestCondition == null)
			{
				TestCondition = (IOperand<bool>)child;
				return;
			}
			if (m_TrueExpression == null)
			{
				TrueExpression = (IOperand<T>)child;
				return;
			}
			if (m_FalseExpression == null)
			{
				FalseExpression = (IOperand<T>)child;
				return;
			}
		}

		public override void ReplaceChild(IOperand oldChild, IOperand newChild)
		{
			// Goes through the setter so the new child gets this as Parent; an unmatched oldChild
			// leaves everything unchanged.
			if (oldChild.Equals(m_TestCondition))
			{
				TestCondition = (IOperand<bool>)newChild;
				return;
			}
			if (oldChild.Equals(m_TrueExpression))
			{
				TrueExpression = (IOperand<T>)newChild;
				return;
			}
			if (oldChild.Equals(m_FalseExpression))
			{
				FalseExpression = (IOperand<T>)newChild;
				return;
			}
		}

		/// <summary>
		/// Registers type accepted by operation.
		/// </summary>
		protected sealed override void RegisterBuilder()
		{
            // Registers a builder taking a bool test and T branches only when a derived type
            // supplies an operation ID.
            if (!string.IsNullOrEmpty(OperationID))
            {
                OperationBuilder.RegisterBuilder(OperationID, typeof (bool), typeof (T), GetType());
            }
		}
    }
}
