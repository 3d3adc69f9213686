namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using System.IO;
    using SysaVo.WinForms;
    using SysaVo.WinForms.Internal;
    using SysaVo.WinForms.Data;
    using System.ComponentModel;
    using System.Security.Permissions;

    /// <summary>
    ///   <para>
    ///      Lets you create comparison (greater, less, equal, etc.) or logical (and, or, not)
    ///      operations on property of different types.</para>
    /// </summary>
    /// <remarks>
    ///   <para>
    ///      Expression objects are immutable, meaning that you cannot change their properties
    ///      at runtime.</para> 
    ///   <example>The following code demonstrates the use of string and numeric comparison
    ///      expressions over fields of specific data-sets as well as generic properties.
    ///      <code>
    ///         //Show all videos from the 'Comedy' (a string comparison) category
    ///         //not including 'The Pink Pather' (a string comparion)
    ///         //that are less than 20 years old (an integer arithmetic operation).
    ///         DateTime aging;
    ///         aging = DateTime.Now.AddYears(-20);
    ///         And testFilter;
    ///         testFilter = new And(new And(new EqualTo(this.Data.Film.Category, "Comedy"),
    ///                                      new NotEqualTo(this.Data.Film.Title, "The Pink Pather")),
    ///                              new GreaterThanOrEqualTo(this.Data.Film.ReleaseDate, aging));
    ///         
    ///         //Set the master filter to the created filter.
    ///         this.Data.Videos.FilterBy = testFilter;
    ///      </code>
    ///   </example>
    /// </remarks>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.BinaryOperation"/>.
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.StringExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.OrderingExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.EqualityNonOrderingExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.MemberExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.LogicalExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.UnaryExpression"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.UnaryExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.IntrinsicExpressions"/>
    /// <seealso cref="SysaVo.WinForms.Data.Expressions.BaseExpressions"/>
    /// <include file='xmldoc.uex' path='docs/block[@id="expression class"]/*'/>
    public abstract class StringComparison : BinaryOperation<bool, string>, IPropertyManagerContainer
    {
        private PropertyManager properties = new PropertyManager(propertyMap, new int[0]);
        /// <summary>
        /// Each name's position is its slot index in the manager; IgnoreCase is slot 0. The
        /// instance initializer above can use this array because static fields are initialized
        /// before any instance exists.
        /// </summary>
        private static readonly string[] propertyMap = {"IgnoreCase"};
        private bool ignoreCase;

        #region Initialization/Cleanup
        /// <summary>
        ///   <para>
        ///      Initializes a new instance of the StringComparison
        ///      class.</para> 
        /// </summary>
        public StringComparison()
        {
            // The backing field starts out false, so this assignment differs from it and always
            // goes through properties.Set, the same as any other change.
            this.IgnoreCase = true;
        }

        /// <summary>
        ///   <para>
        ///      Initializes a new instance of the StringComparison
        ///      class.</para> 
        /// </summary>
        /// <include file='xmldoc.uex' path='docs/param[@id="LeftHandOperand"]/*'/>
        public StringComparison(StringDataField field, string value) :
            base(field, value)
        {
            this.IgnoreCase = true;
        }

        /// <summary>
        ///   <para>
        ///      Initializes a new instance of the StringComparison
        ///      class.</para> 
        /// </summary>
        /// <include file='xmldoc.uex' path='docs/param[@id="LeftHandOperand"]/*'/>
        /// <include file='xmldoc.uex' path='docs/param[@id="RightHandOperand"]/*'/>
        public StringComparison(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) :
            base(leftHandOperand, rightHandOperand)
        {
            this.IgnoreCase = true;
        }
        #endregion

        #region String Comparison Properties
        /// <summary>
        ///   <para>
        ///      Gets or sets a value indicating whether the comparison
        ///      is case insensitive.</para> 
        /// </summary>
        /// <value>
        ///   <para>
        ///      <see langword="true"/> if the comparison is case
        ///      insensitive; <see langword="false"/> if the comparison is
        ///      case sensitive.</para>
        /// </value>
        /// <seealso cref="SysaVo.WinForms.Data.Expressions.StringComparison.ShouldSerializeIgnoreCase"/>
        /// <seealso cref="SysaVo.WinForms.Data.Expressions.StringComparison.ResetIgnoreCase"/>
        [DefaultValue(true)]
        public bool IgnoreCase
        {
            get
            {
                return this.ignoreCase;
            }
            set
            {
                if (this.ignoreCase != value)
                {
                    // The manager is touched only when the value actually changes, so assigning
                    // the current value again does not mark the property as set or dirty.
                    this.ignoreCase = properties.Set<bool>(value, 0);
                }
            }
        }

        /// <summary>
        ///   <para>
        ///     Signals whether the IgnoreCase property should be persisted.
        ///   </para>
        /// </summary>
        private bool ShouldSerializeIgnoreCase()
        {
            // Slot 0 is IgnoreCase, the only name in propertyMap.
            return properties.IsSet(0);
        }

        /// <include file='xmldoc.uex' path='docs/method[@descr="ResetIgnoreCase"]/*'/>
        /// <seealso cref="SysaVo.WinForms.Data.Expressions.StringComparison.IgnoreCase"/>
        /// <seealso cref="SysaVo.WinForms.Data.Expressions.StringComparison.ShouldSerializeIgnoreCase"/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetIgnoreCase()
        {
            // Restores the value given in DefaultValue(true) on IgnoreCase and lets the manager
            // clear slot 0's set state.
            this.ignoreCase = properties.Reset<bool>(0, true);
        }
        #endregion

        #region Nested Property Managers
        private PropertyManager.ContainerCollection propertyManagers()
        {
            return null;
        }

        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level,
                                                        int index, bool reverseOperations, out bool isAnyPropertySet,
                                                        out bool isAnyPropertyDirty)
        {
            // This level's state is written first, and the base class follows at level + 1,
            // starting again at index 0. RestorePropertyManagers must read in exactly this order
            // and with the same level and index values.
            properties.SaveState(savedPropertyManagers, level, index);
            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet,
                                         out isAnyPropertyDirty);
            // The flags are OR-ed in after the base call has assigned them, so a set or dirty base
            // property is never masked by this class.
            isAnyPropertySet |= properties.IsAnySet;
            isAnyPropertyDirty |= properties.IsAnyDirty;
        }

        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level,
                                                        int index, bool reverseOperations)
        {
            // This mirrors ResolveNestedProperties: own state at this level, then the base at
            // level + 1 and index 0.
            properties.RestoreFromState(savedPropertyManagers, level, index);
            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        protected override void ResetDirty()
        {
            // The base is reset first, then this class's own manager, so both levels end up clean.
            base.ResetDirty();
            properties.ResetDirty();
        }

        protected override void MakeSetDirty()
        {
            // The base is marked first, then this class's own manager.
            base.MakeSetDirty();
            properties.MakeSetDirty();
        }
        #endregion

        #region Save/Load
        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            // The order is base data, then manager data, then the value. Load reads the same
            // sequence, so the three must stay in step.
            base.Save(writer);
            properties.Save(writer);
            if (properties.ShouldSerialize(writer, 0))
            {
                // The value is written only when the manager decides slot 0 should be persisted
                // for this writer.
                writer.Write("IgnoreCase", this.ignoreCase);
            }
        }

        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);
            properties.Load(reader);
            // True when the reader's style lacks the Compact flag. In that case a value missing
            // from the stream resets the property to its default. In compact style a missing value
            // leaves the current value alone.
            bool shouldResetCompact = (((IPersistBase)reader).Style & PersistStyle.ApplyProperties) == 0;
            bool result = false;
            if (properties.ShouldSerialize(reader, 0))
            {
                // This initial value is discarded unless Read succeeds.
                bool loadValue = false;
                result = reader.Read("IgnoreCase", ref loadValue);
                if (result)
                {
                    // A loaded value goes through Set, so it is marked as set just like a value
                    // assigned through the property.
                    this.ignoreCase = this.properties.Set<bool>(loadValue, 0);
                }
            }
            // result stays false when the manager says the slot was not serialized or when the
            // read fails. Either way, non-compact loads fall back to true.
            if (shouldResetCompact && !result)
            {
                ResetIgnoreCase();
            }
        }
        #endregion

        private static class Defaults
        {
            public const int IgnoreCase = 0;
        }
    }
}
