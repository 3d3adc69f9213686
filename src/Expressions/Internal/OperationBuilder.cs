using System;
using System.Reflection;
using SysaVo.WinForms.Data.Expressions.Internal;
using System.Collections.Generic;

namespace SysaVo.WinForms.Data.Expressions.Internal
{
	/// <summary>
	/// Loads and retrieves operations from all types which inherit the 
	/// OperationBase object. 
	/// </summary>
	public sealed class OperationBuilder
	{
        /// <summary>
        /// Gets the dictionary of all types that have belonged to 
        /// OperationBase. 
        /// This dictionary is accessed by using the TYPE key to return 
        /// the OperationBuilder object defined by operationKey, which defines how to handle
        /// type conversions. For example. If an operation is defined that compares StockPrice ( a 
        /// decimal) with a string constant, the OperationBuilder for converting a decimal to a 
        /// string constant type would be registered with this key. Values which do not have custom operations
        /// attributed to their conversion will return null. 
        /// </summary>
        public static Dictionary<Type, Dictionary<string, Type>> Types
        {
            // Lazily built. The field is assigned before LoadOperations runs, so registrations
            // made while loading read this same dictionary instead of starting another load.
            get
            {
                // Once the dictionary exists, even if empty, the assembly is never scanned again
                // from this getter.
                if (inputTypeOperations != null)
                {
                    return inputTypeOperations;
                }
                // Keyed by input type, then by operation key, giving the operation type to
                // instantiate.
                inputTypeOperations = new Dictionary<Type, Dictionary<string, Type>>();
                // Fills the dictionary through each operation's InitializeBuilder.
                LoadOperations();
                return inputTypeOperations;
            }
        }

        /// <summary>
        /// Gets the dictionary of all types that have belonged to 
        /// OperationBase.
        /// Calling this property returns a collection that has a key for every type whose value is attributed to OperationBase.
        /// The key is in turn the Type of Action that operation performs. For example, the OperationEqualTo attribute is attributed
        /// to all classes which take two inputs and returns true if they are the same. This dictionary would have a key for that type for every
        /// type that value is attributed to. For example. If StockPriceClosing is a decimal, and OperationEqualTo has been defined for two
        /// decimal values, then the key Decimal will be attributed to the OperationEqualTo operation handler. 
        /// </summary>
        public static Dictionary<Type, List<string>> OutputTypeOperations
        {
            // Lazily built like Types, and assigned before LoadOperations for the same reason.
            get
            {
                if (outputTypeOperations != null)
                {
                    return outputTypeOperations;
                }
                // Keyed by output type, listing each operation key that produces it, without
                // duplicates.
                outputTypeOperations = new Dictionary<Type, List<string>>();
                LoadOperations();
                return outputTypeOperations;
            }
        }
        
        static Dictionary<Type, Dictionary<string, Type>> inputTypeOperations;
        static Dictionary<Type, List<string>> outputTypeOperations;

        /// <summary>
        /// Gets an IOperand object from a string constant ( operation key ) and an input type. This 
        /// corresponds directly to the Types, OutputTypeOperations definitions. 
        /// This method will throw an exception if no operation is defined for the operationKey 
        /// and the inputType, or if the operation cannot be created.
        /// </summary>
        public static IOperand BuildOperation(string operationKey, Type inputType)
        {
            IOperand operand = null;
            // Any lookup miss or construction failure surfaces here as a plain Exception, so
            // callers cannot tell the two cases apart.
            if (!TryBuildOperation(operationKey, inputType, out operand))
            {
                throw new Exception(string.Format("OperationBuilder for type {0} and key {1} was not found", inputType, operationKey));
            }
            return operand;
        }

        /// <summary>
        /// Registers the operation builder given the operation type and inputs. 
        /// </summary>
        public static bool RegisterBuilder(string operationKey, Type inputType, Type outputType, Type operationType)
        {
            Dictionary<string, Type> lutStringTypeFiltering;
            List<string> lutOperandStrings;

            // Reading Types triggers the assembly scan on first use.
            Dictionary<Type, Dictionary<string, Type>> trg = Types;
            bool result = false;
            // The per-input-type table is created on demand, so an unknown input type is never an
            // error.
            if ( !trg.TryGetValue(inputType, out lutStringTypeFiltering) )
            {
                lutStringTypeFiltering = new Dictionary<string, Type>();
                trg.Add( inputType, lutStringTypeFiltering );
            }

            // The first registration for a key and input type wins. A later one is ignored and
            // makes the method return false.
            if( !lutStringTypeFiltering.ContainsKey( operationKey ) )
            {
                lutStringTypeFiltering.Add(operationKey, operationType);
                result = true;
            } 

            // The output-type list is updated even when the input registration was rejected as a
            // duplicate.
            if ( !OutputTypeOperations.TryGetValue( outputType, out lutOperandStrings ) )
            {    
                lutOperandStrings = new List<string>();
                OutputTypeOperations.Add( outputType, lutOperandStrings );
            }

            // Keeps each key at most once per output type.
            if( !lutOperandStrings.Contains( operationKey ) )
            {
                lutOperandStrings.Add( operationKey );
            }

            // True only when a new operation type was added for this key and input type.
            return result;
        }

        /// <summary>
        /// Attempts to create a operand of the defined type using the input and operation key strings. 
        /// Returns false if the OperationBuilder for the operandKey / inputType combination is not registered
        /// or the operand cannot be created. 
        /// </summary>
        public static bool TryBuildOperation(string operationKey, Type inputType, out IOperand result)
        {
            Type type = FindOperationType(operationKey, inputType);
            if ( type != null )
            {
                try
                {
                    // Requires a public parameterless constructor. A cast failure or constructor
                    // exception is swallowed and reported as false.
                    result = (IOperand)Activator.CreateInstance(type);
                }
                catch
                {
                    result = null;
                }
            } 
            else 
            {
                result = null;
            }
            return result != null;
        }

        /// <summary>
        /// Returns true if the operationkey / inputType combination is handled by a registered Operation Builder. 
        /// Returns false otherwise.
        /// </summary>
        public static bool IsOperationRegistered(string operationKey, Type inputType)
        {
            return FindOperationType(operationKey, inputType) != null;
        }

        /// <summary>
        /// Replaces the builder associated with the given operation key string/ input type
        /// with the new builder mapped to the handling Type defined by newType.
        /// Returns true if the tuple already existed (in which case it is being replaced), false otherwise
        /// ( in which case it is being inserted. )
        /// </summary>
        public static bool ReplaceBuilder(string operationKey, Type inputType, Type newType)
        {
            Dictionary<Type, Dictionary<string, Type>> trg = Types;
            Dictionary<string, Type> lutStringTypeFiltering;

            // The table for an input type is created here if absent, so replacing always succeeds.
            bool result = trg.TryGetValue(inputType, out lutStringTypeFiltering);
            if (!result)
            {
                lutStringTypeFiltering = new Dictionary<string, Type>();
                trg.Add(inputType, lutStringTypeFiltering);
            }

            // Only the input-type table changes. OutputTypeOperations is left as it was.
            result = lutStringTypeFiltering.ContainsKey(operationKey);
            if (result)
            {
                lutStringTypeFiltering.Remove(operationKey);
            } 
            // Remove then Add, because Add throws on an existing key.
            lutStringTypeFiltering.Add(operationKey, newType);
            return result;
        }

        /// <summary>
        /// Returns null when either the input type or the key is unknown. It never throws on a
        /// miss.
        /// </summary>
        static Type FindOperationType(string operationKey, Type inputType)
        {
            Type type = null;
            Dictionary<string, Type> filteringOperationStrings;

            if (Types.TryGetValue(inputType, out filteringOperationStrings))
            {
                filteringOperationStrings.TryGetValue(operationKey, out type);
            }
            return type;
        }

        static void LoadOperations()
        {
            // Only operations declared in this assembly are discovered. Types in other assemblies
            // must call RegisterBuilder themselves.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            Type[] types = executingAssembly.GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                if (!types[i].IsSubclassOf(typeof(OperationBase)))
                {
                    continue;
                }
                // Abstract and generic types cannot be created by name, so they are skipped.
                if (types[i].IsAbstract)
                {
                    continue;
                }
                if (types[i].IsGenericType)
                {
                    continue;
                }
                // Needs a public parameterless constructor. The instance exists only to run
                // InitializeBuilder, which does the registering.
                object obj = executingAssembly.CreateInstance(types[i].FullName);
                ((OperationBase)obj).InitializeBuilder();
            }
        }

        public OperationBuilder()
        {
        }
	}
}
