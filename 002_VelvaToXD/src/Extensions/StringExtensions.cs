/*
 * Reflection and JSON helpers that copy, read and check properties by name, plus a depth-first
 * search for WinForms child controls. CopyIfDifferent walks the source's public properties and
 * copies each shared one whose value is non-null, non-empty, non-zero and different from the
 * destination's. When the destination already holds a nested object, it recurses into that object
 * instead of copying it. Whether a property is shared is decided by HasProperties on the source's
 * JSON form by default, or by HasProperty on the destination by reflection. PropertiesToIgnore
 * entries exclude properties by name and declared type, either always or only for one value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Unity.Resolution;

namespace VelvaTo.XD.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Merges source into destination in place, so null or equal source values never overwrite.
        /// Nested levels always use the JSON-based check because the recursive call does not pass
        /// the reflection flag on.
        /// </summary>
        public static void CopyIfDifferent<T1, T2>(this T1 source, T2 destination, List<PropertiesToIgnore>? propertiesToIgnore = null, JsonSerializer? jsonSerializer = null, bool useReflectionMethodToSearchForProperties = false)
        {
            // Get the properties of the source object
            var sourceProperties = source.GetType().GetProperties();

            // Loop through the properties and update the destination object
            foreach (var property in sourceProperties)
            {
                if (!property.CanRead || !property.CanWrite) continue;

                // Check if the destination object has the property
                if ((!useReflectionMethodToSearchForProperties && !source.HasProperties(property.Name, jsonSerializer)) || (useReflectionMethodToSearchForProperties && !destination.HasProperty(property.Name))) continue;

                var value = property.GetValue(source);
                var destinationValue = property.GetValue(destination);

                // Check if the values are different and the source value is not null
                if (value == null || value.Equals(destinationValue)) continue;

                // Check if the property should be ignored
                var ignoreProperty = propertiesToIgnore?.FirstOrDefault(p => p.Name == property.Name && p.Type == property.PropertyType);

                // A null ValueToIgnore skips the property for every value. Otherwise the stored
                // value is converted to the property type, with Nullable unwrapped, before
                // comparing. For example, {Name "Status", Type int?, ValueToIgnore "2"} skips
                // Status only when the source holds 2.
                if (ignoreProperty != null && (ignoreProperty.ValueToIgnore == null || (ignoreProperty.ValueToIgnore != null && value.Equals(Convert.ChangeType(ignoreProperty.ValueToIgnore, Nullable.GetUnderlyingType(ignoreProperty.Type) ?? ignoreProperty.Type))))) continue;

                // Copy the non-default value from the source to the destination
                if ((property.PropertyType.IsValueType && !IsZeroValue(value)) || property.PropertyType == typeof(string) || typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    // Strings count as IEnumerable here, so an empty string is skipped just like
                    // an empty collection.
                    if (value is System.Collections.IEnumerable enumerable && !enumerable.Cast<object>().Any())
                        continue;

                    property.SetValue(destination, value);
                }
                else if (destinationValue == null && !property.PropertyType.IsValueType)
                {
                    // There is nothing to merge into, so the nested object is copied as it is.
                    property.SetValue(destination, value);
                }
                else
                {
                    // Recursively call CopyIfDifferent to compare and copy nested properties
                    CopyIfDifferent(value, destinationValue, propertiesToIgnore, jsonSerializer);
                }
            }

            // Only the numeric type codes can report zero; bool, char, DateTime and custom structs
            // never do, so they are copied whenever they differ. A zero number falls into the
            // recursive branch, and a boxed primitive has no readable and writable properties, so
            // nothing changes. Source 0 over destination 5 keeps 5, while 3 over 5 gives 3.
            static bool IsZeroValue(object value)
            {
                return Type.GetTypeCode(value.GetType()) switch
                {
                    TypeCode.Byte => (byte)value == 0,
                    TypeCode.SByte => (sbyte)value == 0,
                    TypeCode.Int16 => (short)value == 0,
                    TypeCode.Int32 => (int)value == 0,
                    TypeCode.Int64 => (long)value == 0,
                    TypeCode.UInt16 => (ushort)value == 0,
                    TypeCode.UInt32 => (uint)value == 0,
                    TypeCode.UInt64 => (ulong)value == 0,
                    TypeCode.Single => (float)value == 0,
                    TypeCode.Double => (double)value == 0,
                    TypeCode.Decimal => (decimal)value == 0,
                    _ => false,
                };
            }
        }

        /// <summary>
        /// Serializes the object to JSON, using the given serializer's settings when one is
        /// supplied, and treats the name as a JSONPath. A property that the serialization renames
        /// or drops counts as missing.
        /// </summary>
        public static bool HasProperties(this object obj, string propertyName, JsonSerializer? jsonSerializer = null)
        {
            if (jsonSerializer != null)
                return JToken.FromObject(obj, jsonSerializer).SelectToken(propertyName) != null;

            return JObject.Parse(JsonConvert.SerializeObject(obj)).SelectToken(propertyName) != null;
        }

        /// <summary>
        /// Checks the runtime type by reflection; a null object reports false.
        /// </summary>
        public static bool HasProperty(this object obj, string propertyName)
        {
            if (obj is null)
                return false;

            return obj.GetType().GetProperty(propertyName) != null;
        }

        /// <summary>
        /// Null-valued JSON members are ignored, so the new T keeps its defaults for them.
        /// </summary>
        public static T SerializeObject<T>(this JObject Obj, ISmartApp smartApp)
        {
            JsonSerializer jsonSerializer = new()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            return Obj.ToObject<T>(jsonSerializer);
        }

        /// <summary>
        /// The property is found case-insensitively among public instance members; when none
        /// matches, the call does nothing.
        /// </summary>
        public static void SetPropertyIgnoreCase<T>(this T obj, string propertyName, object value)
        {
            var ObjProperty = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            ObjProperty?.SetValue(obj, value, null);
        }

        /// <summary>
        /// Returns null both when no property matches and when its value is null.
        /// </summary>
        public static object GetPropertyIgnoreCase<T>(this T obj, string propertyName)
        {
            var ObjProperty = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            return ObjProperty?.GetValue(obj, null);
        }

        /// <summary>
        /// Uses the static type T, not the runtime type, so an instance passed as its base type
        /// yields only the base's properties.
        /// </summary>
        public static List<PropertyInfo> GetAllProperties<T>(this T obj)
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList();
        }

        /// <summary>
        /// Lazy depth-first walk that yields each match before its descendants and still descends
        /// into controls that matched.
        /// </summary>
        public static IEnumerable<T> GetAllControls<T>(this Control control) where T : Control
        {
            var controls = control.Controls.Cast<Control>();

            foreach (var ctrl in controls)
            {
                if (ctrl is T t)
                {
                    yield return t;
                }

                if (ctrl.Controls.Count > 0)
                {
                    foreach (var childControl in GetAllControls<T>(ctrl))
                    {
                        yield return childControl;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Ignore rule read by CopyIfDifferent: Type is compared with the property's declared type by
    /// equality, so int does not match an int? property.
    /// </summary>
    public class PropertiesToIgnore
    {
        public Type Type { get; set; }
        public string Name { get; set; }
        public object ValueToIgnore { get; set; }
    }
}
