using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlTypes;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Expressions.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Expressions
{
/// <summary>
/// An <see cref="OperationBase"/> provides an abstract class for all operation operand types.
/// </summary>
public abstract class OperationBase : IPropertyManagerContainer, IOperand, IPersistable {
	public const string
		And = "and",
		Or = "or",
		Not = "not",
		Addition = "addition",
		Subtraction = "subtraction",
		Division = "division",
		Multiplication = "multiplication",
		Equal = "equal",
		NotEqual = "notEqual",
		LessThan = "lessThan",
		GreaterThan = "greaterThan",
		LessThanEqual = "lessThanEqual",
		GreaterThanEqual = "greaterThanEqual",
		IsNull = "isNull",
		IsNotNull = "notNull",
		Contains = "contains",
		StartsWith = "startsWith",
		EndsWith = "endsWith",

		SameYear = "sameYear",
		SameMonth = "sameMonth",
		SameWeek = "sameWeek",
		SameDay = "sameDay",
		SameDayAndDayBefore = "sameDayAndDayBefore",
		SameHour = "sameHour",
		SameQuarter = "sameQuarter",

		Within1Minute = "within1Minute",
		Within5Minutes = "within5Minutes",
		Within10Minutes = "within10Minutes",
		Within15Minutes = "within15Minutes",
		Within30Minutes = "within30Minutes",
		Within1Hour = "within1Hour",
		Within12Hours = "within12Hours",

		Leaf = "Leaf",

		DayOfMonth = "dayOfMonth",
		DayOfWeek = "dayOfWeek",
		WeekOfMonth = "weekOfMonth",
		MonthOfYear = "monthOfYear",
		YearOfDate = "yearOfDate",
		TimeOfDate = "timeOfDate",
		DateOfDateTime = "dateOfDateTime",
		Ticks = "ticks",

		First = "first",
		// comparison & casting operators
		Condition = "condition",

		// round operators
		Floor = "floor",
		Ceiling = "ceiling",
		Round = "round",

		// t-sql operators
		Abs = "abs"
		;

	/// <summary>
	/// No property names and no ids are registered here, so this manager's save, restore and
	/// persist calls run over an empty set unless a subclass supplies more.
	/// </summary>
	private static readonly string[]
	propertyNames = {
	};

	private PropertyManager
	propertyManager = new PropertyManager(propertyNames, 
	new int[] {
	});

	// is use for recursive resolutions
	private IOperand parent = null;
	/// <summary>
	/// Public, mutable and shared by all instances; only part of the name constants are listed
	/// here, for example Ceiling, Abs, TimeOfDate and First are not.
	/// </summary>
	public static List<string>
	Operations = new List<string>() {
		And, Or, Not,
		Equal, NotEqual, LessThan, GreaterThan, LessThanEqual, GreaterThanEqual,
		IsNull, IsNotNull, Contains, StartsWith, EndsWith,
		Addition, Subtraction, Division, Multiplication,
		Floor, Round,
		SameYear, SameMonth, SameWeek, SameDay, SameDayAndDayBefore, SameHour, SameQuarter,
		Within1Minute, Within5Minutes, Within10Minutes, Within15Minutes, Within30Minutes, Within1Hour, Within12Hours,
		Leaf,
		DayOfMonth, DayOfWeek, WeekOfMonth, MonthOfYear, YearOfDate,
		Condition
	};

	protected abstract void RegisterBuilder();


	/// <summary>
	/// All children operands.
	/// </summary>
	/// <value>An array of <see cref="IOperand"/>s</value>
	public abstract IOperand[] Children { get; }
	/// <summary>
	/// Returns the value out of the given data row for this operation
	/// </summary>
	public abstract IComparable GetValue(object dataRow);
	/// <summary>
	/// Removes the child node from the operation.
	/// Used for children of operation that support multiple children, usually
	/// n-ary operations.
	/// </summary>
	/// <param name="child">The child <see cref="IOperand"/> to remove.</param>
	public abstract void RemoveChild(IOperand child);
	public abstract void AddChild(IOperand child);
	/// <summary>
	/// Replaces an old child with a new child in the operation.
	/// </summary>
	/// <param name="oldChild">The old child.</param>
	/// <param name="newChild">The new child.</param>
	public abstract void ReplaceChild(IOperand oldChild, IOperand newChild);

	/// <summary>
	/// Subclasses override this to write their own nested property managers; the base only writes
	/// its own manager at the given level and index and reports whether any property is set or
	/// dirty.
	/// </summary>
	[CLSCompliant(false)]
	protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty){
		this.propertyManager.SaveState(savedPropertyManagers, level, index);
		isAnyPropertySet = this.propertyManager.IsAnySet;
		isAnyPropertyDirty = this.propertyManager.IsAnyDirty;
	}

	/// <summary>
	/// Reads must mirror the order and level/index used in ResolveNestedProperties, or state lands
	/// on the wrong manager.
	/// </summary>
	[CLSCompliant(false)]
	protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations){
		this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
	}

	protected virtual void ResetDirty(){
		this.propertyManager.ResetDirty();
	}

	protected virtual void MakeSetDirty(){
		this.propertyManager.MakeSetDirty();
	}

	#region IPersistable interface

	[CLSCompliant(false)]
	protected virtual void Save(IPersistWriter writer){
		this.propertyManager.Save(writer);
	}

	[CLSCompliant(false)]
	protected virtual void Load(IPersistReader reader){
		this.propertyManager.Load(reader);
	}

	#endregion

	/// <summary>
	/// Internal entry so the builder can make a subclass register itself without RegisterBuilder
	/// being public.
	/// </summary>
	internal void InitializeBuilder() {
		RegisterBuilder();
	}

#region IOperand Interface Implementation

	/// <summary>
	/// The parent operation of this <see cref="IOperand"/>
	/// </summary>
	public IOperand Parent { get { return this.parent; } set { this.parent = value; } }

	/// <summary>
	/// The ID of this operation.
	/// </summary>
	string IOperand.ID {
		get { return this.OperationID; }
	}

	/// <summary>
	/// The base has no ID; an empty string is what both IOperand.ID and ToString return unless a
	/// subclass overrides this.
	/// </summary>
	protected virtual string OperationID { get { return String.Empty; } }

	/// <summary>
	/// Checks if the this operation, or a child recursively, contains the <see cref="DataField"/>
	/// searched for.
	/// </summary>
	/// <param name="field">The <see cref="DataField"/> to check for.</param>
	/// <returns>true if the <see cref="DataField"/> is located in either this operator or
	/// one of it's children recursively; otherwise, false</returns>
	public bool ContainsDataField(DataField field) {
        // Null child slots are skipped, so an operation with unfilled operands still answers
        // without throwing.
        IOperand[] children = this.Children;
        for (int i = 0; i < children.Length; i++)
        {
            IOperand child = children[i];
            if (child != null)
            {
                if (child.ContainsDataField(field) == true)
                    return true;
            }
        }
		return false;
	}

	/// <summary>
	/// Recursively retrieves the <see cref="IOperand"/>s which represent
	/// a leaf in the operation tree structure.
	/// </summary>
	/// <returns>Collection with all leaf <see cref="DataField"/>s
	/// of this operation.</returns>
	public IList<DataField> GetDataFields()
	{
		// Fields are de-duplicated with List.Contains, so each field appears once in first-seen
		// order; the cost is quadratic in the number of fields.
		List<DataField> df_list = new List<DataField>();
        IOperand[] children = this.Children;
		foreach (IOperand child in children)
		{
			if (child != null)
			{
				IList<DataField> df = child.GetDataFields();
				foreach(DataField field in df)
					if (df_list.Contains(field) == false)
						df_list.Add(field);
			}
		}
		return df_list; 
	}

	#endregion

	#region Relational Operators

	/// <summary>
	/// Gets a list of all operation types, which may take the specified type as one parameter.
	/// </summary>
	/// <param name="types">A list of types, which shall be used as parameter.</param>
	/// <returns>A list of all operation types, which must <see cref="IOperand"/>
	/// of the specified <see cref="Type"/> as parameter.</returns>
	public static List<string> GetOperationsPerParameterTypes(params Type[] types) {
		List<string> operations = new List<string>();
		foreach (Type type in types) {
			// A parameter of type IOperand accepts every operation, so the whole static list is
			// returned at once and any types after it are ignored.
			if (type == typeof(IOperand))
				return OperationBase.Operations;
			Type baseType = type;
			// Climbs to the topmost class below object, ValueType or OperationBase, so a derived
			// operand type is looked up under the same key as its root base class.
			while (baseType.BaseType != null
				&& baseType.BaseType != typeof(object)
				&& baseType.BaseType != typeof(ValueType)
				&& baseType.BaseType != typeof(OperationBase))
				baseType = baseType.BaseType;
			// When that root class is generic, its last type argument becomes the lookup key
			// instead of the class itself, so operands share entries by the value type they carry.
			Type[] genericArguments = baseType.GetGenericArguments();
			if (genericArguments != null && genericArguments.Length > 0)
				baseType = genericArguments[genericArguments.Length - 1];
			Dictionary<string, Type> paramTypeOperations;
			// Types with no registered operations add nothing; a parameter type is matched by key
			// presence, whatever type its inner entry maps to.
			if (OperationBuilder.Types.TryGetValue(baseType, out paramTypeOperations)) {
				foreach (string operatorId in paramTypeOperations.Keys) {
					if (operations.Contains(operatorId) == false) operations.Add(operatorId);
				}
			}
		}
		// Leaf is appended after the loop, so it is present even when no type matched or the array
		// is empty, and it can appear twice if a registered type already lists it.
		operations.Add(OperationBase.Leaf);
		return operations;
	}

	/// <summary>
	/// Gets a list of all operation types, which may return the specified type as result.
	/// </summary>
	/// <param name="types">A list of types, which shall be used as result.</param>
	/// <returns>A list of all operation types, which return the specified <see cref="Type"/>
	/// as result.</returns>
	public static List<string> GetOperationsPerReturnTypes(params Type[] types) {
		List<string> operations = new List<string>();
		foreach (Type type in types) {
			// As with parameter types, IOperand short-circuits to the full static list.
			if (type == typeof(IOperand))
				return OperationBase.Operations;
			Type baseType = type;
			while (baseType.BaseType != null
				&& baseType.BaseType != typeof(object)
				&& baseType.BaseType != typeof(ValueType)
				&& baseType.BaseType != typeof(OperationBase))
				baseType = baseType.BaseType;
			Type[] genericArguments = baseType.GetGenericArguments();
			if (genericArguments != null && genericArguments.Length > 0)
				baseType = genericArguments[genericArguments.Length - 1];
			List<string> returnTypeOperations;
			// A missing key leaves returnTypeOperations null, so the null check below stands in
			// for the TryGetValue result.
			OperationBuilder.OutputTypeOperations.TryGetValue(baseType, out returnTypeOperations);
			if (returnTypeOperations != null) {
				foreach(string operatorId in returnTypeOperations) {
					if (operations.Contains(operatorId) == false) operations.Add(operatorId);
				}
			}
		}
		// Leaf is always appended last, even when no return type matched.
		operations.Add(OperationBase.Leaf);
		return operations;
	}

	/// <summary>
	/// Gets a list of allowed parameter <see cref="Type"/>s for a given operator.
	/// </summary>
	/// <param name="operatorId">The ID of the operation.</param>
	/// <returns>
	/// List of acceptable parameter <see cref="Type"/>s.
	/// </returns>
	public static Type[] GetOperationParameterTypes(string operatorId) {
		List<Type> types = new List<Type>();
		// Collects every input type registered for the operator; an unknown id yields an empty
		// array, never null.
		foreach (KeyValuePair<Type, Dictionary<string, Type>> operation_types in OperationBuilder.Types)
			if (operation_types.Value.TryGetValue(operatorId, out Type type))
				types.Add(operation_types.Key);
		return types.ToArray();
	}

	/// <summary>
	/// Gets a list of all possible return <see cref="Type"/>s for a given operator.
	/// </summary>
	/// <param name="operatorId">The ID of the operation.</param>
	/// <returns>
	/// The return <see cref="Type"/>s for a given operator.
	/// </returns>
	public static Type[] GetOperationReturnTypes(string operatorId) {
		List<Type> types = new List<Type>();
		// An unknown operator id yields an empty array.
		foreach (KeyValuePair<Type, List<string>> operation_types in OperationBuilder.OutputTypeOperations)
			if (operation_types.Value.Contains(operatorId))
				types.Add(operation_types.Key);
		return types.ToArray();
	}

	#endregion

	#region IFormatOperator Members

	public virtual T Format<T>(IFormatter<T> formatter) {
		return formatter.Format(this);
	}

	void IOperand.UpdateDataFields(DataFieldCollection dataFields) {
		IOperand[] children = this.Children;
		for (int i = 0; i < children.Length; i++) {
			IOperand child = children[i];
			// Null slots are skipped so partially built trees can still be updated.
			if (child == null)
				continue;
			child.UpdateDataFields(dataFields);
		}
	}

	#endregion

	#region object Members

	public override string ToString(){
		return this.OperationID;
	}

	#endregion


	// explicit implementation of the internal classes
	// so it doesn't run over the public interface

	#region IPropertyManagerContainer Members

	void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty) {
		// The interface members are implemented explicitly and forward to the protected virtuals,
		// keeping these methods off the public surface while letting subclasses override them.
		ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
	}

	void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) {
		RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
	}

	void IPropertyManagerContainer.ResetDirty() {
		ResetDirty();
	}

	void IPropertyManagerContainer.MakeSetDirty() {
		MakeSetDirty();
	}

	#endregion

	#region IPersistable Members

	void IPersistable.Save(IPersistWriter writer) {
			Save(writer);
	}

	void IPersistable.Load(IPersistReader reader) {
		Load(reader);
	}

	#endregion
}

// Class OperationBase
}
