namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using System.IO;

    using SysaVo.WinForms.Data.Expressions.Internal;
    using SysaVo.WinForms.Internal;

    /// <summary>
    /// Represents a binary operation (AND, OR, comparisons, arithmetic, etc.)
    /// </summary>
    /// <typeparam name="TOutput">The type of the result of this operation.</typeparam>
    /// <typeparam name="TInput">The type of both inputs of this operation.</typeparam>
    public abstract class BinaryOperation<TOutput, TInput> : OperationBase, IPropertyManagerContainer, IOperand<TOutput>, IOperand, IBinaryOperation
        where TOutput : IComparable
        where TInput : IComparable
    {
        #region Fields
        /// <summary>List of persisted properties.</summary>
        private static readonly String[] persistedProperties = new String[] { "LeftHandOperand", "RightHandOperand" };
        /// <summary>Manages the persisted properties.</summary>
        private PropertyManager propManager = new PropertyManager(persistedProperties, new int[] { 0, 1 });
        /// <summary>The left hand operand.</summary>
        private IOperand<TInput> leftHandOperand;
        /// <summary>The right hand operand.</summary>
        private IOperand<TInput> rightHandOperand;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public BinaryOperation()
        {
        }

        /// <summary>
        /// Constructor to compare the DataField with a constant value.
        /// </summary>
        /// <param name="field">The DataField, the left hand operand.</param>
        /// <param name="value">The value, the right hand operand.</param>
        protected BinaryOperation(DataField field, TInput value)
        {
            this.LeftHandOperand = (IOperand<TInput>)field.CreateLeafOperand();
            this.RightHandOperand = (IOperand<TInput>)field.CreateLeafOperand(value);
        }

        /// <summary>
        /// Constructor to initialize the binary operation.
        /// </summary>
        /// <param name="leftHandOperand">The left hand operand.</param>
        /// <param name="rightHandOperand">The right hand operand.</param>
        public BinaryOperation(IOperand<TInput> leftHandOperand, IOperand<TInput> rightHandOperand)
        {
            this.LeftHandOperand = leftHandOperand;
            this.RightHandOperand = rightHandOperand;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Registers the operation under its ID and input type with the builder.
        /// </summary>
        protected sealed override void RegisterBuilder()
        {
            if (!String.IsNullOrEmpty(this.OperationID))
            {
                OperationBuilder.RegisterBuilder(
                    this.OperationID,
                    typeof(TInput),
                    typeof(TOutput),
                    this.GetType());
            }
        }

        /// <summary>
        /// Gets the typed value.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <returns>The typed value.</returns>
        public abstract TOutput GetTypedValue(object dataRow);
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the left hand operand; the operand's Parent is set to this operation.
        /// </summary>
        public IOperand<TInput> LeftHandOperand
        {
            get
            {
                return this.leftHandOperand;
            }
            set
            {
                this.leftHandOperand = value;

                if (this.leftHandOperand != null)
                {
                    this.leftHandOperand.Parent = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets the right hand operand; the operand's Parent is set to this operation.
        /// </summary>
        public IOperand<TInput> RightHandOperand
        {
            get
            {
                return this.rightHandOperand;
            }
            set
            {
                this.rightHandOperand = value;

                if (this.rightHandOperand != null)
                {
                    this.rightHandOperand.Parent = this;
                }
            }
        }

        /// <summary>
        /// Gets the list of child operands: the left, then the right hand operand.
        /// </summary>
        public override IOperand[] Children
        {
            get
            {
                return new IOperand[] { this.LeftHandOperand, this.RightHandOperand };
            }
        }
        #endregion

        #region IBinaryOperation Members
        IOperand IBinaryOperation.LeftHandOperand
        {
            get { return this.LeftHandOperand; }
            set { this.LeftHandOperand = (IOperand<TInput>)value; }
        }

        IOperand IBinaryOperation.RightHandOperand
        {
            get { return this.RightHandOperand; }
            set { this.RightHandOperand = (IOperand<TInput>)value; }
        }

        Type IBinaryOperation.InputType
        {
            get { return typeof(TInput); }
        }

        Type IBinaryOperation.OutputType
        {
            get { return typeof(TOutput); }
        }
        #endregion

        #region IOperand Members
        /// <summary>
        /// Gets the value of this operand.
        /// </summary>
        /// <param name="dataRow">A data row to get values from.</param>
        /// <returns>The value of this operand.</returns>
        public override IComparable GetValue(object dataRow)
        {
            return this.GetTypedValue(dataRow);
        }

        /// <summary>
        /// Removes the specified operand from the children.
        /// </summary>
        /// <param name="child">The operand to remove.</param>
        public override void RemoveChild(IOperand child)
        {
            if (child.Equals(this.leftHandOperand))
            {
                this.LeftHandOperand = null;
            }
            else if (child.Equals(this.rightHandOperand))
            {
                this.RightHandOperand = null;
            }
        }

        /// <summary>
        /// Adds the operand to the first empty slot, left before right; when both are set it is ignored.
        /// </summary>
        /// <param name="child">The operand to be added.</param>
        public override void AddChild(IOperand child)
        {
            if (this.leftHandOperand == null)
            {
                this.LeftHandOperand = (IOperand<TInput>)child;
            }
            else if (this.rightHandOperand == null)
            {
                this.RightHandOperand = (IOperand<TInput>)child;
            }
        }

        /// <summary>
        /// Replaces a child operand with another one.
        /// </summary>
        /// <param name="oldChild">The operand to be replaced.</param>
        /// <param name="newChild">The operand replacing it.</param>
        public override void ReplaceChild(IOperand oldChild, IOperand newChild)
        {
            if (oldChild.Equals(this.leftHandOperand))
            {
                this.LeftHandOperand = (IOperand<TInput>)newChild;
            }
            else if (oldChild.Equals(this.rightHandOperand))
            {
                this.RightHandOperand = (IOperand<TInput>)newChild;
            }
        }
        #endregion

        #region Persistence Support
        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(
            BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            this.propManager.SaveState(savedPropertyManagers, level, index);

            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

            isAnyPropertySet = isAnyPropertySet || this.propManager.IsAnySet;
            isAnyPropertyDirty = isAnyPropertyDirty || this.propManager.IsAnyDirty;
        }

        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            this.propManager.RestoreFromState(savedPropertyManagers, level, index);

            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        protected override void ResetDirty()
        {
            base.ResetDirty();

            this.propManager.ResetDirty();
        }

        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();

            this.propManager.MakeSetDirty();
        }

        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            base.Save(writer);

            this.propManager.Save(writer);

            writer.WriteObject("LeftHandOperand", this.LeftHandOperand, null);
            writer.WriteObject("RightHandOperand", this.RightHandOperand, null);
        }

        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);

            this.propManager.Load(reader);

            // With ApplyProperties clear, an operand that was not read is cleared.
            bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;
            bool isRead = false;

            if (this.propManager.ShouldSerialize(reader, 0))
            {
                IOperand<TInput> operand = (IOperand<TInput>)reader.ReadObject("LeftHandOperand", this.LeftHandOperand, null, out isRead);
                if (isRead)
                {
                    this.LeftHandOperand = operand;
                }
            }
            if (resetMissing && !isRead)
            {
                this.LeftHandOperand = null;
            }

            isRead = false;
            if (this.propManager.ShouldSerialize(reader, 1))
            {
                IOperand<TInput> operand = (IOperand<TInput>)reader.ReadObject("RightHandOperand", this.RightHandOperand, null, out isRead);
                if (isRead)
                {
                    this.RightHandOperand = operand;
                }
            }
            if (resetMissing && !isRead)
            {
                this.RightHandOperand = null;
            }
        }
        #endregion
    }
}
