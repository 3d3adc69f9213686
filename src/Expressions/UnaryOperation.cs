namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SysaVo.WinForms.Data.Expressions.Internal;
    using SysaVo.WinForms.Internal;

    /// <summary>
    /// Represents a unary operation (NOT, ABS, RANDOM, IS NULL, etc.)
    /// </summary>
    /// <typeparam name="TOutput">The type of the result of this operation.</typeparam>
    /// <typeparam name="TInput">The type of the input of this operation.</typeparam>
    public abstract class UnaryOperation<TOutput, TInput> : OperationBase, IPropertyManagerContainer, IOperand<TOutput>, IOperand
        where TOutput : IComparable
        where TInput : IComparable
    {
        #region Fields
        /// <summary>List of persisted properties.</summary>
        private static readonly String[] persistedProperties = new String[] { "Operand" };
		/// <summary>Manages the persisted properties.</summary>
		private PropertyManager propManager = new PropertyManager(persistedProperties, new int[] { 0 });
        /// <summary>
        /// Holds a pointer to an operand.
        /// </summary>
        private IOperand<TInput> operand;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public UnaryOperation()
        {
        }

        /// <summary>
        /// Constructor to initialize the operation using the DataField.
        /// </summary>
        /// <param name="field">The DataField.</param>
        protected UnaryOperation(DataField field)
        {
            // The leaf operand built by the field is cast to IOperand<TInput>, so the field must
            // produce an operand of the input type or the cast throws InvalidCastException.
            this.Operand = (IOperand<TInput>)field.CreateLeafOperand();
        }

        /// <summary>
        /// Constructor to initialize the unary operation.
        /// </summary>
        /// <param name="operand">An operand.</param>
        public UnaryOperation(IOperand<TInput> operand)
        {
            this.Operand = operand;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method that will add the operation to the list of operations
        /// of expression manager.
        /// </summary>
        protected sealed override void RegisterBuilder()
        {
            // Only operations that report an operation ID are registered. With a null or empty ID
            // the type cannot be built by ID from the builder.
            if (!String.IsNullOrEmpty(this.OperationID))
            {
                // The builder is keyed by ID together with the input and output types, so one ID
                // such as Equal can map to a different class for each data type.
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
        /// <returns>
        /// The typed value.
        /// </returns>
        public abstract TOutput GetTypedValue(object dataRow);
        #endregion

        #region Properties

		/// <summary>
		/// Gets or sets an IOperand on which the operation is performed.
		/// </summary>
		public IOperand<TInput> Operand
		{
			get
			{
				return this.operand;
			}

			// Assigning through this setter keeps the child's Parent pointing at this operation. A
			// null value just clears the slot, and the old operand's Parent is left as it was.
			set
			{
				this.operand = value;

				if (this.operand != null)
				{
					this.operand.Parent = this;
				}
			}
		}

        /// <summary>
        /// Gets the list of child operands.
        /// </summary>
        public override IOperand[] Children
        {
            get
            {
                // There is always exactly one entry, even when no operand is set, so the array may
                // hold null.
                IOperand[] list = new IOperand[] { this.Operand };

                return list;
            }
        }

        #endregion

        #region IOperand Members

        /// <summary>
        /// Gets the value of this operand.
        /// </summary>
        /// <param name="dataRow">A data row to get values from.</param>
        /// <returns>
        /// The value of this operand.
        /// </returns>
        public override IComparable GetValue(object dataRow)
        {
            return this.GetTypedValue(dataRow);
        }

        /// <summary>
        /// Removes the specified operand from the list of children.
        /// </summary>
        /// <param name="child">The operand and its children.</param>
        public override void RemoveChild(IOperand child)
        {
            //// Set the operand to null if it is the one that is removed
            if (child.Equals(this.operand))
            {
                // This goes through the property rather than the field, so any later parent
                // handling stays in one place. The removed child's Parent is not reset here.
                this.Operand = null;
            }
        }

        /// <summary>
        /// Adds the specified operand and its children.
        /// </summary>
        /// <param name="child">The operand to be added.</param>
        public override void AddChild(IOperand child)
        {
            // A unary operation has only one slot. When an operand is already present, the new
            // child is ignored without an error.
            if (this.operand == null)
            {
                // The child must be an IOperand<TInput>, or the cast throws.
                this.Operand = (IOperand<TInput>)child;
            }
        }

        /// <summary>
        /// Replaces the child operand with another one.
        /// </summary>
        /// <param name="oldChild">The old operand that will be replaced.</param>
        /// <param name="newChild">New new Operand that will replace the old.</param>
        public override void ReplaceChild(IOperand oldChild, IOperand newChild)
        {
            // Nothing changes unless oldChild is the current operand. A null oldChild throws
            // NullReferenceException.
            if (!oldChild.Equals(this.operand))
            {
                return;
            }

            this.Operand = (IOperand<TInput>)newChild;
        }
        #endregion

        #region Persistence Support

        /// <summary>
        /// Gets the CollectionOfContainers.
        /// </summary>
        /// <returns>
        /// A PropertyManager.CollectionOfContainers.
        /// </returns>
        private PropertyManager.ContainerCollection GetPersistedPropertiesContainer()
        {
            return null;
        }

        /// <summary>
        /// Resolves the nested properties.
        /// </summary>
        /// <param name="savedPropertyManagers">Binary writer.</param>
        /// <param name="level">Level.</param>
        /// <param name="index">Property manager index.</param>
        /// <param name="reverseOperations">Reverse operations.</param>
        /// <param name="isAnyPropertySet">Is any property set.</param>
        /// <param name="isAnyPropertyDirty">Is any property dirty.</param>
        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(
            BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // This level's state is written first, and then the base class writes one level deeper
            // at index 0. RestorePropertyManagers must read in the same order and use the same
            // level numbers.
            this.propManager.SaveState(savedPropertyManagers, level, index);

            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

            // The flags from the base class are merged with this manager's flags, so either source
            // marks the whole operation as set or dirty.
            isAnyPropertySet = isAnyPropertySet || this.propManager.IsAnySet;
            isAnyPropertyDirty = isAnyPropertyDirty || this.propManager.IsAnyDirty;
        }

        /// <summary>
        /// Restores the property managers.
        /// </summary>
        /// <param name="savedPropertyManagers">Binary writer.</param>
        /// <param name="level">Level.</param>
        /// <param name="index">Property manager index.</param>
        /// <param name="reverseOperations">Reverse operations.</param>
        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            this.propManager.RestoreFromState(savedPropertyManagers, level, index);

            // This mirrors ResolveNestedProperties and uses level + 1 and index 0 for the base
            // class, so the reader stays aligned with what was saved.
            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        /// <summary>
        /// Resets the dirty state.
        /// </summary>
        protected override void ResetDirty()
        {
            base.ResetDirty();

            this.propManager.ResetDirty();
        }

        /// <summary>
        /// Makes the set dirty state.
        /// </summary>
        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();

            this.propManager.MakeSetDirty();
        }

        /// <summary>
        /// Save this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
		[CLSCompliant(false)]
		protected override void Save(IPersistWriter writer)
		{
			base.Save(writer);

			// The manager's state is written before the operand, and Load reads it back in the
			// same order.
			this.propManager.Save(writer);

			PersistStyle style = writer.Style;

			// Null is passed as the default, so the operand is written even when it is null.
			writer.WriteObject("Operand", this.Operand, null);
		}

        /// <summary>
        /// Load from the reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
		[CLSCompliant(false)]
		protected override void Load(IPersistReader reader)
		{
			base.Load(reader);

			this.propManager.Load(reader);

			PersistStyle style = reader.Style;

			bool isIndividualized = ((reader.Style & PersistStyle.ApplyProperties) != 0);

			bool isIndividual = false;

			// Index 0 is the "Operand" entry in persistedProperties.
			if (this.propManager.ShouldSerialize(reader, 0))
			{
				IOperand<TInput> readOperand = (IOperand<TInput>)reader.ReadObject("Operand", this.Operand, null, out isIndividual);

				// The read value is applied only when the reader reports the operand as stored
				// individually. Otherwise the current operand stays.
				if (isIndividual)
				{
					this.Operand = readOperand;
				}
			}

			// For a reader that is not individualized, the operand is cleared unless it was read
			// individually just above.
			if (!isIndividualized && !isIndividual)
			{
				this.Operand = null;
			}
		}
        #endregion

        /// <summary>
        /// Default values.
        /// </summary>
        private static class Defaults
        {
            /// <summary>The zero value.</summary>
            public const int Zero = 0;
        }
    }
}
