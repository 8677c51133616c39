using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.SQLServer.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies the properties from one object to another object if the value from the destination is different from the source  
        /// </summary>
        /// <typeparam name="T1">The type of the source</typeparam>
        /// <typeparam name="T2">The type of the destination</typeparam>
        /// <param name="source">The source object with the properties to be copied to the destination object</param>
        /// <param name="destination">The destination object to receive the properties that are received from the source.</param>
        /// <param name="propertiesToIgnore">List of properties to ignore.</param>
        /// <param name="jsonSerializer">the serializer object to be used to search for properties</param>
        /// <param name="useReflectionMethodToSearchForProperties">if true, this method will go through the first-level properties of the source and destination object using reflection</param>
        public static void CopyIfDifferent<T1, T2>(T1 source, T2 destination, List<PropertiesToIgnore> propertiesToIgnore = null, JsonSerializer jsonSerializer = null, bool useReflectionMethodToSearchForProperties = false)
        {
            // Properties are taken from the runtime type of the source, not from T1, so a derived
            // source contributes its extra properties too.
            PropertyInfo[] sourceProperties = source.GetType().GetProperties();

            foreach (PropertyInfo sourceProperty in sourceProperties)
            {
                if (sourceProperty.CanRead == true)
                {
                    if (sourceProperty.CanWrite == true)
                    {
                        // By default a property is only copied when the JSON form of the source
                        // contains a token of that name; properties the serializer leaves out,
                        // such as nulls or ignored members, are skipped.
                        if (useReflectionMethodToSearchForProperties == true || HasProperties(source, sourceProperty.Name, jsonSerializer) == false)
                        {
                            // With the reflection option the JSON check is bypassed and the
                            // property is kept only if the destination's runtime type declares a
                            // property of the same name.
                            if (useReflectionMethodToSearchForProperties == true)
                            {
                                if (HasProperty(destination, sourceProperty.Name) == false)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }

                        var sourceValue = sourceProperty.GetValue(source);
                        // The source's PropertyInfo is used to read the destination when the
                        // destination is of a type that declares this property; otherwise the
                        // destination's own property of the same name is used.
                        PropertyInfo destinationProperty = sourceProperty.DeclaringType.IsInstanceOfType(destination) ? sourceProperty : destination.GetType().GetProperty(sourceProperty.Name);
                        var destinationValue = destinationProperty.GetValue(destination);

                        // A null source value is never copied, so a destination value can't be
                        // cleared to null through this method.
                        if (sourceValue != null)
                        {
                            if (sourceValue.Equals(destinationValue) == false)
                            {
                                // An ignore rule matches only when both the name and the exact
                                // property type agree; a rule for int will not match an int?
                                // property.
                                PropertiesToIgnore propertiesToIgnoreFound = propertiesToIgnore?.FirstOrDefault(x => x.Name == sourceProperty.Name && x.Type == sourceProperty.PropertyType);

                                if (propertiesToIgnoreFound != null)
                                {
                                    // A rule without a value ignores the property whatever its
                                    // value; a rule with a value ignores only that value.
                                    if (propertiesToIgnoreFound.ValueToIgnore == null)
                                    {
                                        continue;
                                    }
                                    else if (propertiesToIgnoreFound.ValueToIgnore != null)
                                    {
                                        // ValueToIgnore is converted to the rule's type before
                                        // comparison, so a rule can hold 0 as an int for a long
                                        // property and still match 0L.
                                        if (sourceValue.Equals(Convert.ChangeType(propertiesToIgnoreFound.ValueToIgnore, Nullable.GetUnderlyingType(propertiesToIgnoreFound.Type) ?? propertiesToIgnoreFound.Type)))
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // Value types are copied only when non-default, so 0, 0.0 or 0m in
                                // the source never overwrites the destination. Strings and
                                // collections are copied directly; every other reference type is
                                // merged member by member.
                                if ((sourceProperty.PropertyType.IsValueType == true && HasDefaultValue(sourceValue) == false) || sourceProperty.PropertyType == typeof(string) || typeof(System.Collections.IEnumerable).IsAssignableFrom(sourceProperty.PropertyType))
                                {
                                    IEnumerable sourceValueList = sourceValue as IEnumerable;

                                    if (sourceValueList != null)
                                    {
                                        // Empty collections are not copied, so an empty source
                                        // list leaves the destination's list as it was.
                                        if (sourceValueList.Cast<object>().Any() == false)
                                        {
                                            continue;
                                        }
                                    }

                                    destinationProperty.SetValue(destination, sourceValue);
                                }
                                else
                                {
                                    // The nested merge always uses the JSON lookup mode, whatever
                                    // the caller chose; a null destination object takes the source
                                    // value directly.
                                    if (destinationValue == null && !sourceProperty.PropertyType.IsValueType)
                                    {
                                        destinationProperty.SetValue(destination, sourceValue);
                                    }
                                    else
                                    {
                                        CopyIfDifferent(sourceValue, destinationValue, propertiesToIgnore, jsonSerializer);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether an object has property or not.
        /// </summary>
        /// <param name="obj">The object to checl.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="jsonSerializer">the serializer object to be used to search for properties</param>
        /// <returns>True if the object has a property, false otherwise.</returns>
        public static bool HasProperties(this object obj, string propertyName, JsonSerializer jsonSerializer = null)
        {
            if (jsonSerializer != null)
            {
                // SelectToken takes a JSON path, so a name containing dots or brackets is treated
                // as a path rather than a plain property name.
                return JToken.FromObject(obj, jsonSerializer).SelectToken(propertyName) != null ? true : false;
            }
            else
            {
                // Without a serializer, the default JsonConvert settings decide which properties
                // appear, and the object is serialized in full for each lookup.
                JObject jObject = JObject.Parse(JsonConvert.SerializeObject(obj));

                return jObject.SelectToken(propertyName) != null ? true : false;
            }
        }

        /// <summary>
        /// Checks whether the object has a property or not.
        /// </summary>
        /// <param name="obj">the object to check</param>
        /// <param name="propertyName">the property name</param>
        /// <returns>returns true if the object has the property, false otherwsie</returns>
        public static bool HasProperty(this object obj, string propertyName)
        {
            if (obj == null)
            {
                return false;
            }

            // GetProperty throws AmbiguousMatchException when a derived type hides a base property
            // of the same name.
            return obj.GetType().GetProperty(propertyName) != null;
        }

        /// <summary>
        /// Serialises a JSON object to a defined C# object.
        /// </summary>
        /// <typeparam name="T">The object to serialise the JSON object to.</typeparam>
        /// <param name="Obj">The JSON object to serialise to the specified T object.</param>
        /// <param name="smartApp">The smart application object.</param>
        /// <returns>An object of T type, deserialised from the specified JSON object.</returns>
        public static T SerializeObject<T>(this JObject Obj, ISmartApp smartApp)
        {
            // Null JSON values are ignored, so the matching members of T keep their constructor or
            // initializer values.
            JsonSerializer jsonSerializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            JToken jtoken = Obj;

            return jtoken.ToObject<T>(jsonSerializer);
        }

        /// <summary>
        /// Sets the value of a property on the defined object, using the base case sensitivity.
        /// </summary>
        /// <typeparam name="T">The object on which to set the value of a property.</typeparam>
        /// <param name="obj">The object on which to set the value of a property.</param>
        /// <param name="propertyName">The name of the property on which to set the value.</param>
        /// <param name="value">The value to set to the defined property.</param>
        public static void SetPropertyIgnoreCase<T>(this T obj, string propertyName, object value)
        {
            // Uses the runtime type, so properties of a derived type are found even when T is a
            // base type; a name that matches two properties differing only in case throws.
            PropertyInfo propertyInfo = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            if (propertyInfo == null)
            {
                // An unknown property name is silently ignored.
                return;
            }

            propertyInfo.SetValue(obj, value, null);
        }

        /// <summary>
        /// Gets tehe value of a property on the defined object, using the base case sensitivity.
        /// </summary>
        /// <typeparam name="T">The object on which to get the value of the proerty.</typeparam>
        /// <param name="obj">The object on which to get the value of the proerty.</param>
        /// <param name="propertyName">The name of the property on which to get the value.</param>
        /// <returns>The value of the defined prperty on the specified object.</returns>
        public static object GetPropertyIgnoreCase<T>(this T obj, string propertyName)
        {
            PropertyInfo propertyInfo = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            if (propertyInfo == null)
            {
                // Returns null both for a missing property and for a property whose value is null.
                return null;
            }

            return propertyInfo.GetValue(obj, null);
        }

        /// <summary>
        /// Gets a list of the defined object's properties.
        /// </summary>
        /// <typeparam name="T">The object to get the properties from.</typeparam>
        /// <param name="obj">The object to get the properties from.</param>
        /// <returns>A list of the defined object's properties.</returns>
        public static List<PropertyInfo> GetAllProperties<T>(this T obj)
        {
            // Unlike the other helpers this uses the compile-time type T, so a derived object
            // passed as a base type lists only the base type's properties.
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList();
        }

        /// <summary>
        /// Gets a list of the defined control's child controls and all their grandchild controls of the defined generic type.
        /// </summary>
        /// <typeparam name="T">The generic type to get.</typeparam>
        /// <param name="control">The control on which to look for its child controls and all their grandchild controls of the defined generic type.</param>
        /// <returns>Returns an enumerator collection of generic type.</returns>
        public static IEnumerable<T> GetAllControls<T>(this Control control) where T : Control
        {
            // Depth-first: each child's descendants are yielded before the child itself. Nothing
            // is collected in advance, so iteration runs over the live control tree.
            foreach (Control child in control.Controls)
            {
                // Look for controls recusrvively (descendants).
                foreach (T earlierChild in child.GetAllControls<T>())
                {
                    // Return the child of the specified control, if any.
                    yield return earlierChild;
                }

                T childOfGenericControltype = child as T;

                if (childOfGenericControltype != null)
                {
                    yield return childOfGenericControltype;
                }
            }
        }

        #region private methods

        /// <summary>
        /// Helper method to check if the value set to an object's property is default or not.
        /// </summary>
        /// <param name="value">The value to check if default or not.</param>
        /// <returns>True if the value is default, false otherwise.</returns>
        private static bool HasDefaultValue(object value)
        {
            bool result = false;
            // Non-numeric value types such as bool, DateTime, char and enums fall to the default
            // case and are never treated as default, so a false or an enum's zero value is still
            // copied.
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                    result = (byte)value == default(byte);
                    break;
                case TypeCode.SByte:
                    result = (sbyte)value == default(sbyte);
                    break;
                case TypeCode.Int16:
                    result = (Int16)value == default(Int16);
                    break;
                case TypeCode.Int32:
                    result = (Int32)value == default(Int32);
                    break;
                case TypeCode.Int64:
                    result = (Int64)value == default(Int64);
                    break;
                case TypeCode.UInt16:
                    result = (UInt16)value == default(UInt16);
                    break;
                case TypeCode.UInt32:
                    result = (UInt32)value == default(UInt32);
                    break;
                case TypeCode.UInt64:
                    result = (UInt64)value == default(UInt64);
                    break;
                case TypeCode.Single:
                    result = (Single)value == default(Single);
                    break;
                case TypeCode.Double:
                    result = (Double)value == default(Double);
                    break;
                case TypeCode.Decimal:
                    result = (Decimal)value == default(Decimal);
                    break;
                default:
                    break;
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// A class to represent the properties that have to be ignored because they are special value types. 
    /// This object will be used in the <see cref="ObjectExtensions.CopyIfDifferent"/> method.
    /// </summary>
    public class PropertiesToIgnore
    {
        private Type type;

        /// <summary>
        /// Gets or sets the value type of the property.
        /// </summary>
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        private string name;

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private object valueToIgnore;

        /// <summary>
        /// Gets or sets the value of the property that has to be ignored and hence not assigned to the destination object.
        /// </summary>
        public object ValueToIgnore
        {
            get { return valueToIgnore; }
            set { valueToIgnore = value; }
        }
    }
}
