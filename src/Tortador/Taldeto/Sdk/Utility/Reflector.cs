using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Tortador.Taldeto.Sdk.Utility
{
    /// <summary>
    /// Class that provides various reflection helpers to get and set object members based on a 'path' as a string value.
    /// 
    /// For example, you can access a member called
    /// 
    /// person.Entity.Company.Name
    /// 
    /// as a string. The class supports nested objects and collections and uses
    /// either indexes or keys to access collection items.
    /// </summary>
    public class Reflector
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(Reflector));

        /// <summary>
        /// Puts the variables dictionary behind a property named Dictionary, so EvaluateFunction
        /// can read a variable through the normal path syntax "Dictionary[name].child" and
        /// GetValue's IDictionary branch.
        /// </summary>
        private class DictionaryWrapper
        {
            private Dictionary<string, object> dictionary;

            public DictionaryWrapper(Dictionary<string, object> dictionary)
            {
                this.dictionary = dictionary;
            }

            public Dictionary<string, object> Dictionary { get { return dictionary; } }
        }


        #region Type Constructor Methods

        /// <summary>
        /// Returns a type instance for a given type by reflecting its
        /// default constructor.
        /// </summary>
        /// <param name="type">Type to instantiate</param>
        /// <returns>New instance or null</returns>
        public static object ConstructType(Type type)
        {
            // Returns null when the type has no public parameterless constructor. An exception
            // thrown by the constructor itself arrives wrapped in a TargetInvocationException.
            if (type == null)
                throw new ArgumentNullException("type");

            ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
            if (ci == null)
                return null;

            return ci.Invoke(null);
        }


        /// <summary>
        /// Returns a type instance for a given type via generics which cast
        /// to the output value. Type is created by reflecting its default
        /// constructor.
        /// </summary>
        /// <typeparam name="T">Type to instantiate</typeparam>
        /// <returns>new Instance or Null</returns>	
        public static T ConstructType<T>()
        {
            Type type = typeof(T);

            // Value types report no parameterless constructor here, so for them this returns
            // default(T).
            ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
            if (ci == null)
                return default(T);

            return (T)ci.Invoke(null);
        }


        /// <summary>
        /// Replaces the property's value with a new default-constructed instance and returns what
        /// the getter then yields. If the type cannot be constructed, the property is set to null.
        /// Any failure is rethrown as ReflectorException.
        /// </summary>
        public static object InitializeMember(object instance, PropertyInfo info)
        {
            if (instance == null || info == null)
                return null;
            try
            {
                object value = ConstructType(info.PropertyType);
                info.SetValue(instance, value, null);
                // callers assume a value so safer to retrieve it with GetValue()
                return info.GetValue(instance, null);
            }
            catch (Exception ex)
            {
                throw new ReflectorException(
                    "Reflection Error: could not initialize member " + info.PropertyType.FullName, ex);
            }
        }


        /// <summary>
        /// Returns a new array of the property's element type with length size, with the existing
        /// items copied to the front. For example, length 2 and size 5 keep items 0 and 1 and leave
        /// slots 2 to 4 empty. A size smaller than the current length, or a value-type element
        /// array that cannot be cast to object[], is logged and gives null.
        /// </summary>
        public static object[] InitializeMemberArray(object[] array, PropertyInfo info, int size)
        {
            if (info == null || size < 0)
                return null;

            try
            {
                Type type = info.PropertyType.GetElementType();
                if (array == null)
                    return (object[])Array.CreateInstance(type, size);

                Array newArray = Array.CreateInstance(type, size);
                Array.Copy(array, newArray, array.Length);

                return (object[])newArray;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred initializing member array", ex);
            }
            return null;
        }

        #endregion

        #region Function Evaluation

        /// <summary>
        /// Uses the default lookup: public instance and static methods.
        /// </summary>
        private static object EvaluateFunction(object methodActor, string functionName, string functionArguments, Dictionary<string, object> variables)
        {
            return EvaluateFunction(methodActor, functionName, functionArguments, variables, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
        }

        /// <summary>
        /// Evaluates a function on the given object. Arguments are split on commas and any argument
        /// that names an entry of the variables dictionary is replaced by that entry's value.
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="functionArguments"></param>
        /// <returns>output of the executed code</returns>
        private static object EvaluateFunction(object methodActor, string functionName, string functionArguments, Dictionary<string, object> variables, BindingFlags bindingFlags)
        {
            // Every argument is passed as its raw string, unless its base name is a key in
            // variables.
            if (methodActor == null || string.IsNullOrEmpty(functionName))
                return null;


            var w = new DictionaryWrapper(variables);
            List<object> parms = new List<object>();
            if (!string.IsNullOrEmpty(functionArguments))
            {
                var manualParameters = functionArguments.SafeSplit(",", '\\');
                foreach (string variableName in manualParameters)
                {
                    // Without variables there is nothing to substitute, so the text is passed
                    // unchanged.
                    if (variables == null || variables.Count == 0)
                    {
                        parms.Add(variableName);
                        continue;
                    }

                    var baseName = ReflectorTokenizer.GetBaseMemberName(variableName);
                    if (!variables.ContainsKey(baseName))
                    {
                        parms.Add(variableName);
                        continue;
                    }

                    // A variable reference carrying a bracket index is rejected instead of
                    // resolved.
                    if (!String.IsNullOrEmpty(ReflectorTokenizer.GetBracketIndex(ReflectorTokenizer.GetBaseMember(variableName))))
                        throw new ReflectorException("Error parsing variable name in function call. The Reflector does not handle indexed variables: " + baseName);

                    var childMembers = ReflectorTokenizer.GetChildMember(variableName);
                    // For an argument "order.Total" with a variable "order", this builds
                    // "Dictionary[order].Total" and evaluates it against the wrapper.
                    string dictValue = "Dictionary[" + baseName + "]";
                    if (!string.IsNullOrEmpty(childMembers))
                        dictValue = dictValue + "." + childMembers;

                    var value = Reflector.GetValue(w, dictValue, variables);
                    // A variable that resolves to null is passed as its name instead, so no
                    // element of parms is ever null.
                    if (value == null)
                        value = baseName;
                    parms.Add(value);
                }
            }

            var types = new List<Type>(parms.Count);

            foreach (var parm in parms)
                types.Add(parm.GetType());

            MethodInfo method;
            try
            {
                // First tries an exact overload match on the runtime types of the arguments. If
                // that fails, it falls back to a lookup by name only, using bindingFlags.
                method = methodActor.GetType().GetMethod(functionName, types.ToArray());
                if (method == null)
                    method = methodActor.GetType().GetMethod(functionName, bindingFlags);

                // Any failure here surfaces as ReflectorException, including an ambiguous name,
                // mismatched arguments, or an exception thrown by the invoked method.
                if (method != null)
                    return method.Invoke(methodActor, parms.ToArray());

                // A method that cannot be found gives null, not an exception.
                return null;
            }
            catch (Exception ex)
            {
                throw new ReflectorException("Reflector::EvaluateFunction(): Reflection error: could not find specified method", ex);
            }
        }

        #endregion

        #region GetValue

        /// <summary>
        /// Evaluates an object path based on strings: "company.Entity.Address.Entity.Email"
        /// Member and indexer values can be mixed: "company.Orders[0].Entity.Entity.Amount" 
        /// Indexers can be numeric:                "company.Orders[0]" 
        /// or strings for custom type collections: "company.Entry[EntryCompanyType].EntryId"    
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="member"> </param>
        /// <returns></returns>
        public static object GetValue(object instance, string member)
        {
            return Reflector.GetValue(instance, member, null);
        }

        public static T GetValue<T>(object instance, string member)
        {
            return (T)Reflector.GetValue(instance, member, null);
        }



        public static T GetValue<T>(object instance, string member, Dictionary<string, object> variables)
        {
            return (T)Reflector.GetValue(instance, member, variables);
        }


        /// <summary>
        /// Evaluates an object path based on strings: "Customer.Entity.Address.Entity.Email"
        /// Member and indexer values can be mixed: "Customer.Orders[0].Entity.Entity.Amount" 
        /// Indexers can be numeric:                "Customer.Orders[0]" 
        /// or strings for custom type collections: "Customer.Addresses[Billing].Entity"
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="member"> </param>
        /// <param name="variables">
        /// A dictionary of Member Name / values. When a function in the path is evaluated, any argument
        /// that names a member in the dictionary is replaced by the value in the dictionary.
        /// </param>
        /// <returns></returns>
        public static object GetValue(object instance, string member, Dictionary<string, object> variables)
        {
            // A null or empty path, or a null instance, reads as null.
            if (String.IsNullOrEmpty(member) || instance == null)
                return null;

            // The branches below treat a null childMembers as the last path segment and a null
            // bracketIndex as a segment without brackets.
            string childMembers = ReflectorTokenizer.GetChildMember(member);
            string baseMember = ReflectorTokenizer.GetBaseMember(member);
            string baseMemberName = ReflectorTokenizer.GetBaseMemberName(baseMember);
            string bracketIndex = ReflectorTokenizer.GetBracketIndex(baseMember);


            Type l_oType = instance.GetType();
            // The lookup is case-insensitive and includes non-public members. Only the first match
            // is used.
            MemberInfo[] oMembers = l_oType.GetMember(baseMemberName,
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);


            // Members of a COM object are not visible through GetMember, so the segment is read as
            // a property through late binding.
            if (oMembers.Length == 0 && l_oType.Name == "__ComObject")
            {
                return l_oType.InvokeMember(baseMemberName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.GetProperty, null, instance, null);
            }

            // An unknown member throws. Format and Format_Json catch this and treat the
            // placeholder as empty.
            if (oMembers == null || oMembers.Length == 0)
                throw new ReflectorException("Reflection Error: member does not exist: " + member);


            MemberInfo l_oResultMember = oMembers[0];
            if (l_oResultMember.MemberType == MemberTypes.Property)
            {
                PropertyInfo l_oResultProperty = (PropertyInfo)l_oResultMember;

                // *** Handle a generic Dictionary/IDictionary with a [Name] reference
                if (l_oResultProperty.MemberType == MemberTypes.Property &&
                    typeof(IDictionary).IsAssignableFrom(l_oResultProperty.PropertyType))
                {
                    // The bracket text is used as a string key, as in "Addresses[Billing]". A
                    // missing dictionary, missing brackets, or an unknown key all read as null.
                    string key = ReflectorTokenizer.GetBracketIndex(baseMember);
                    IDictionary dict = (IDictionary)l_oResultProperty.GetValue(instance, null);
                    if (dict == null || key == null || !dict.Contains(key))
                        return null;


                    if (childMembers == null)
                        return dict[key];

                    return Reflector.GetValue(dict[key], childMembers, variables);
                }
                else if (bracketIndex == null)
                {
                    // *** Just a regular object property
                    if (childMembers == null)
                        return l_oResultProperty.GetValue(instance, null);


                    // Reading a child of a null property constructs the intermediate object and
                    // stores it on the instance, so a read can change the object graph.
                    var value = l_oResultProperty.GetValue(instance, null);

                    if (value == null)
                        value = Reflector.InitializeMember(instance, l_oResultProperty);

                    return Reflector.GetValue(value, childMembers, variables);
                }
                else // must be array property
                {
                    // *** Handle Array properties
                    if (l_oResultProperty.PropertyType.IsArray) // ** our result is known to be an array
                    {
                        object[] array = (object[])l_oResultProperty.GetValue(instance, null);

                        int lnIndex = 0;
                        // "+" addresses a new slot after the end: a length-2 array grows to 3 and
                        // index 2 is used.
                        if (bracketIndex.Equals("+"))
                        {
                            // Create a new item at end of collection
                            if (array == null)
                                array = Reflector.InitializeMemberArray(array, l_oResultProperty, 1);
                            else
                                array = Reflector.InitializeMemberArray(array, l_oResultProperty, array.Length + 1);

                            lnIndex = array.Length - 1;
                        }
                        else
                        {
                            // A numeric index past the end grows the array to index + 1.
                            lnIndex = Convert.ToInt32(bracketIndex);
                            if (array == null || lnIndex >= array.Length)
                                array = Reflector.InitializeMemberArray(array, l_oResultProperty, lnIndex + 1);
                        }

                        if (childMembers == null)
                            return array[lnIndex];
                        else
                        {
                            // A null element is default-constructed before descending into it.
                            if (array[lnIndex] == null)
                            {
                                ConstructorInfo ctor = array.GetType().GetElementType().GetConstructor(Type.EmptyTypes);
                                array[lnIndex] = ctor.Invoke(null);
                            }

                            return Reflector.GetValue(array[lnIndex], childMembers, variables);
                        }
                    }
                    else // *** Must be a indexed collectioned
                    {
                        // *** Handle ICollection and IList objects (arrays and collections)
                        // *** this code uses  explicit Item member late-binding 


                        // note: we can't use IDictionary check here since we don't know the key type
                        object collection = l_oResultProperty.GetValue(instance, null);
                        // A missing collection reads as null, as a missing dictionary does.
                        if (collection == null)
                            return null;
                        // Other collections are read through their "Item" indexer.
                        PropertyInfo indexerProp = collection.GetType().GetProperty("Item");
                        if (indexerProp == null)
                            throw new ReflectorException(
                                "Reflection Error: indexer could not be found: " + member);

                        object value = null;

                        // specific default reflection indexer methods
                        ParameterInfo[] pi = indexerProp.GetIndexParameters();
                        Type PType = pi[0].ParameterType;
                        TypeCode PCode = Type.GetTypeCode(PType);
                        // The indexer's parameter type decides the key. Int32 indexers get the
                        // bracket text as a number, and all others get it as a string.
                        if (PCode == TypeCode.Int32)
                        {
                            int lnIndex = Convert.ToInt32(bracketIndex);
                            try
                            {
                                value = indexerProp.GetValue(collection, new object[] { lnIndex });
                            }
                            catch (Exception ex)
                            {
                                // PropertyInfo.GetValue wraps indexer exceptions, so an
                                // out-of-range index is recognised through InnerException and
                                // reads as null. Other failures leave value null.
                                if (ex.InnerException is System.ArgumentOutOfRangeException)
                                    return null;
                            }
                        }
                        else
                            value = indexerProp.GetValue(collection, new object[] { bracketIndex });

                        // *** Return the value - no children left
                        if (childMembers == null)
                            return value;

                        // *** More objects to parse - carry on
                        return Reflector.GetValue(value, childMembers, variables);
                    }
                }
            }
            else if (l_oResultMember.MemberType == MemberTypes.Method)
            {
                // The text the tokenizer extracts as parameters goes to EvaluateFunction, which
                // substitutes variables.
                var manualParms = ReflectorTokenizer.GetFunctionParameters(baseMember);
                var result = Reflector.EvaluateFunction(instance, l_oResultMember.Name, manualParms, variables);

                if (string.IsNullOrEmpty(childMembers))
                    return result;

                return Reflector.GetValue(result, childMembers, variables);
            }
            else if (l_oResultMember.MemberType == MemberTypes.Field)
            {
                // Unlike properties, a null field is not constructed. A deeper path through it
                // reads as null.
                FieldInfo fieldResult = (FieldInfo)l_oResultMember;
                object fieldValue = fieldResult.GetValue(instance);

                if (string.IsNullOrEmpty(childMembers))
                    return fieldValue;

                return Reflector.GetValue(fieldValue, childMembers, variables);
            }

            // Other member kinds, such as events, read as null.
            return null;
        }



        #endregion

        #region SetValue

        /// <summary>
        /// Evaluates a object.member value as a string, so it can be used to assign values to 
        /// objects with string based paths.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="value"></param>
        /// <param name="bindingFlags"></param>
        /// <returns></returns>
        public static void SetValue(object instance, string member, object value, BindingFlags bindingFlags)
        {
            // These overloads default to public instance and static members. Unlike GetValue,
            // non-public members are found only if the caller passes flags for them.
            Reflector.SetValue(instance, member, value, null, bindingFlags);
        }
        public static void SetValue(object instance, string member, object value)
        {
            Reflector.SetValue(instance, member, value, null);
        }
        public static void SetValue(object instance, string member, object value, Dictionary<string, object> variables)
        {
            Reflector.SetValue(instance, member, value, variables, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
        }

        /// <summary>
        /// Evaluates a object.member value as a string, so it can be used to assign values to 
        /// objects with string based paths.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="member"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static void SetValue(object instance, string member, object value, Dictionary<string, object> variables, BindingFlags bindingFlags)
        {
            if (String.IsNullOrEmpty(member) || instance == null)
                return;

            // Matching is always case-insensitive. Recursive calls use the default flags, so
            // custom bindingFlags apply only to the first segment.
            bindingFlags |= BindingFlags.IgnoreCase;
            string childMembers = ReflectorTokenizer.GetChildMember(member);
            string baseMember = ReflectorTokenizer.GetBaseMember(member);
            string baseMemberName = ReflectorTokenizer.GetBaseMemberName(baseMember);
            string bracketIndex = ReflectorTokenizer.GetBracketIndex(baseMember);

            Type l_oType = instance.GetType();
            MemberInfo[] oMembers = l_oType.GetMember(baseMemberName, bindingFlags);
            if (oMembers == null || oMembers.Length == 0)
                throw new ReflectorException("Reflection Error: member does not exist: " + member);


            MemberInfo l_oResultMember = oMembers[0];
            if (l_oResultMember.MemberType == MemberTypes.Property)
            {
                PropertyInfo l_oResultProperty = (PropertyInfo)l_oResultMember;

                // Without brackets a dictionary property is assigned as a whole, as any other.
                if (bracketIndex != null && typeof(IDictionary).IsAssignableFrom(l_oResultProperty.PropertyType))
                {
                    string key = ReflectorTokenizer.GetBracketIndex(baseMember);
                    IDictionary l_oDict = (IDictionary)l_oResultProperty.GetValue(instance, null);
                    // A missing dictionary is constructed and stored first, as other intermediates are.
                    if (l_oDict == null)
                        l_oDict = (IDictionary)Reflector.InitializeMember(instance, l_oResultProperty);

                    if (childMembers == null)
                    {
                        // The last segment adds the key or overwrites its value.
                        if (!l_oDict.Contains(key))
                            l_oDict.Add(key, value);
                        else
                            l_oDict[key] = value;
                    }
                    else
                    {
                        // A deeper path under a missing key is ignored without error.
                        if (!l_oDict.Contains(key))
                            return;

                        Reflector.SetValue(l_oDict[key], childMembers, value, variables);
                    }
                }
                else if (bracketIndex == null)
                {

                    if (childMembers == null)
                    {
                        if (value != null)
                        {
                            // A byte[] assigned to a string property is decoded as UTF-8. Other
                            // incompatible values go through Convert.ChangeType, which throws when
                            // they cannot be converted, for example "abc" to int.
                            if (value is byte[] && l_oResultProperty.PropertyType == typeof(string))
                                value = Encoding.UTF8.GetString((byte[])value);
                            else if (!l_oResultProperty.PropertyType.IsAssignableFrom(value.GetType()))
                                value = Convert.ChangeType(value, l_oResultProperty.PropertyType);
                        }
                        l_oResultProperty.SetValue(instance, value, null);
                    }
                    else
                    {
                        // A null intermediate object is constructed and stored before descending,
                        // as in GetValue.
                        var item = l_oResultProperty.GetValue(instance, null);
                        if (item == null)
                            item = Reflector.InitializeMember(instance, l_oResultProperty);
                        Reflector.SetValue(item, childMembers, value, variables);
                    }
                }
                else // array property
                {
                    int index;
                    int arrayLength;
                    object[] array;

                    if (l_oResultProperty.PropertyType.IsArray)
                    {
                        index = 0;
                        arrayLength = 0;

                        if (bracketIndex == null)
                            throw new ReflectorException("Reflection error: array syntax incorrect: " + member);

                        array = (object[])l_oResultProperty.GetValue(instance, null);
                        if (array != null)
                            arrayLength = array.Length;
                        // "+" appends: with length 3 the index is 3 and the array grows to 4. An
                        // index of 5 on length 2 grows the array to 6, with slots 2 to 4 left
                        // empty.
                        if (bracketIndex.Equals("+"))
                            index = arrayLength;
                        else
                            index = Convert.ToInt32(bracketIndex);

                        if (array == null || index >= array.Length)
                            array = Reflector.InitializeMemberArray(array, l_oResultProperty, index + 1);

                        if (childMembers == null)
                            array[index] = value;
                        else
                        {
                            if (array[index] == null)
                            {
                                ConstructorInfo ctor = array.GetType().GetElementType().GetConstructor(Type.EmptyTypes);
                                array[index] = ctor.Invoke(null);
                            }

                            Reflector.SetValue(array[index], childMembers, value, variables);
                        }

                        // Growing creates a new array, so the result is always written back to the
                        // property.
                        l_oResultProperty.SetValue(instance, array, null);
                    }
                    else // *** Must be a indexed collectioned
                    {
                        // *** Handle ICollection and IList objects (arrays and collections)
                        // *** this code uses  explicit Item member late-binding 

                        // Get the collection or dictionary object first
                        object collection = l_oResultProperty.GetValue(instance, null);
                        if (collection == null)
                            throw new ReflectorException("Unable to reflect given property");

                        // Now retrieve the Indexer property off the object - look for "Item"
                        PropertyInfo indexerProp = collection.GetType().GetProperty("Item");
                        // Bracket text that names a variable is replaced by that variable's value.
                        // A non-string value becomes null.
                        if (variables != null && variables.ContainsKey(bracketIndex))
                        {
                            // [Key] property is a dictionary dereference - replace from variables as a string
                            bracketIndex = variables[bracketIndex] as string;
                        }

                        // As in GetValue, an Int32 indexer gets the bracket text as a number.
                        object itemIndex = indexerProp.GetIndexParameters()[0].ParameterType == typeof(int) ? (object)Convert.ToInt32(bracketIndex) : bracketIndex;

                        // Try the default indexer logic first - but this might fail for some Generic Type
                        try
                        {
                            // If the indexer setter fails, set_Item is invoked by late binding on
                            // the collection's declared members.
                            indexerProp.SetValue(collection, value, new object[] { itemIndex });
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(string.Format("Exception occurred when run indexer.SetValue. Try to set Item property directly. Reflector.SetValue : {0}", ex.Message));

                            // explicitly call the Set_Item method
                            BindingFlags setFlag = BindingFlags.SetProperty | BindingFlags.DeclaredOnly |
                                                   BindingFlags.Public | BindingFlags.Instance;

                            collection.GetType().InvokeMember("Item", setFlag,
                                                              null,
                                                              collection,
                                                              new object[] { itemIndex, value });
                        }
                    }
                }
            }
            else if (l_oResultMember.MemberType == MemberTypes.Method)
            {
                var manualParms = ReflectorTokenizer.GetFunctionParameters(baseMember);
                // The method is called even when nothing follows it. Its result is only used as
                // the target for the rest of the path.
                var result = Reflector.EvaluateFunction(instance, l_oResultMember.Name, manualParms, variables, bindingFlags);

                if (string.IsNullOrEmpty(childMembers))
                    return;

                Reflector.SetValue(result, childMembers, value, variables);
            }
        }


        #endregion






        /// <summary>
        /// Replaces each {path} with GetValue(instance, path).ToString(). Null values and paths
        /// that fail become empty text. With Id 42, "Order {Id} shipped" gives "Order 42 shipped".
        /// </summary>
        public static string Format(string format, object instance)
        {
            var sb = new StringBuilder();
            do
            {
                int at = format.IndexOf("{");
                if (at < 0)
                {
                    sb.Append(format);
                    break;
                }

                int at2 = format.IndexOf("}", at);
                if (at == at2 - 1)
                {
                    // handle {}
                    sb.Append(format.Substring(0, at));
                    if (at2 == format.Length - 1)
                        break;

                    format = format.Substring(at2 + 1);
                }
                else
                {
                    // property - find matching {
                    string prop;
                    // An unclosed brace takes the rest of the string as the path.
                    if (at2 > -1)
                        prop = format.Substring(at + 1, at2 - at - 1);
                    else
                        prop = format.Substring(at + 1);

                    // An inner placeholder is resolved first and spliced back into the text. With
                    // Key = "A", "{Items[{Key}]}" becomes "{Items[A]}", which the next pass
                    // resolves.
                    if (prop.Contains("{"))
                    {
                        // nested dynamic property
                        int lnAt = format.IndexOf("{", at + 1);
                        string lcNested = format.Substring(lnAt, at2 - lnAt + 1); //  find at + 1

                        string left = Format(lcNested, instance); // this should resolve the nested property

                        string expression = format.Substring(0, lnAt);
                        string right = format.Substring(at2 + 1);

                        // Combine back into the original full expression
                        format = expression + left + right;
                    }
                    else
                    {
                        string value = null;
                        try
                        {
                            object result = GetValue(instance, prop);
                            if (result != null)
                                value = result.ToString();
                        }
                        catch (ReflectorException ex)
                        {
                            // swallow failed properties on the assumption they are optional
                            Logger.WarnFormat("ReflectorException occurred processing format {0}: {1}", format, ex.Message);
                        }
                        if (value == null)
                            value = string.Empty;

                        // is full format operator
                        if (sb.Length == 0 && at == 0 && at2 == format.Length - 1) 
                            return value;

                        // Literal text before the placeholder is copied as is.
                        if (at != 0)
                            sb.Append(format.Substring(0, at));

                        sb.Append(value);
                        // Stops when the placeholder ends the text or is unclosed. Otherwise it
                        // continues with the text after it.
                        if (at2 <= -1 || at2 == format.Length - 1)
                            break;

                        format = format.Substring(at2 + 1);
                    }
                }
            } while (format != null);

            return sb.ToString();
        }

        /// <summary>
        /// Same rules as Format, but placeholders are written &lt;path&gt;, so the braces of JSON
        /// text pass through untouched.
        /// </summary>
        public static string Format_Json(string format, object instance)
        {
            var sb = new StringBuilder();
            do
            {
                int at = format.IndexOf("<");
                if (at < 0)
                {
                    sb.Append(format);
                    break;
                }

                int at2 = format.IndexOf(">", at);
                if (at == at2 - 1)
                {
                    // handle <>
                    sb.Append(format.Substring(0, at));
                    if (at2 == format.Length - 1)
                        break;

                    format = format.Substring(at2 + 1);
                }
                else
                {
                    // property - find matching <
                    string prop;
                    if (at2 > -1)
                        prop = format.Substring(at + 1, at2 - at - 1);
                    else
                        prop = format.Substring(at + 1);

                    if (prop.Contains("<"))
                    {
                        // nested dynamic property
                        int lnAt = format.IndexOf("<", at + 1);
                        string lcNested = format.Substring(lnAt, at2 - lnAt + 1); //  find at + 1

                        string left = Format_Json(lcNested, instance); // this should resolve the nested property

                        string expression = format.Substring(0, lnAt);
                        string right = format.Substring(at2 + 1);

                        // Combine back into the original full expression
                        format = expression + left + right;
                    }
                    else
                    {
                        string value = null;
                        try
                        {
                            object result = GetValue(instance, prop);
                            if (result != null)
                                value = result.ToString();
                        }
                        catch (ReflectorException ex)
                        {
                            // swallow failed properties on the assumption they are optional
                            Logger.WarnFormat("ReflectorException occurred processing format {0}: {1}", format, ex.Message);
                        }
                        if (value == null)
                            value = string.Empty;

                        // is full format operator
                        if (sb.Length == 0 && at == 0 && at2 == format.Length - 1)
                            return value;

                        if (at != 0)
                            sb.Append(format.Substring(0, at));

                        sb.Append(value);
                        if (at2 <= -1 || at2 == format.Length - 1)
                            break;

                        format = format.Substring(at2 + 1);
                    }
                }
            } while (format != null);

            return sb.ToString();
        }

        /// <summary>
        /// Finds a public method by name only. Exceptions from the method arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static object CallMethod(object instance, string methodName, params object[] parameters)
        {
            MethodInfo mi = instance.GetType().GetMethod(methodName);
            return mi.Invoke(instance, parameters);
        }
    }
}
