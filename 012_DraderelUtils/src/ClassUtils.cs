/*
 * Reflection and serialization helpers: a deep copy through BinaryFormatter, a test for
 * primitive-like types, and conversion between an object's public properties and a name-to-value
 * dictionary, which AsDictionary produces and ToObject consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Draderel.Utils;

namespace Draderel.Utils
{
    public static class ClassUtils
    {
        public static T Clone<T>(this T other)
        {
            return DeepCopy(other);
        }

        /// <summary>
        /// Serializes and deserializes the given object to create a deep copy.
        /// </summary>
        /// <param name="other">The object reference to create a deep copy of.</param>
        public static T DeepCopy<T>(this T other)
        {
            // Every object in the graph must be marked serializable or BinaryFormatter throws. The
            // copy shares no references with the source.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, other);
                // Rewinds to the start so Deserialize reads exactly what Serialize just wrote.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        public static bool IsSimpleType(Type type)
        {
            // Nullable<T> is judged by its T, so int? counts as simple. String and decimal need
            // explicit checks because IsPrimitive is false for them, and types such as DateTime
            // count as not simple.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return IsSimpleType(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive 
              || type.IsEnum 
              || type.Equals(typeof(string)) 
              || type.Equals(typeof(decimal));
        }

        public static T ToObject<T>(this IDictionary<string, object> source) where T : class, new()
        {
            T someObject = new T();
            Type someObjectType = someObject.GetType();

            foreach (KeyValuePair<string, object> item in source)
            {
                // Names match case-sensitively. A key with no matching public property makes
                // GetProperty return null, so SetValue throws, and a value of the wrong type also
                // throws.
                someObjectType.GetProperty(item.Key).SetValue(someObject, item.Value, null);
            }

            return someObject;
        }

        /// <summary>
        /// The default flags take only public instance properties declared on the runtime type
        /// itself, so inherited properties are left out.
        /// </summary>
        public static IDictionary<string, object> AsDictionary(
              this object source, BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
        {
            return source.GetType().GetProperties(bindingAttr).ToDictionary
            (
                propInfo => propInfo.Name,
                propInfo => propInfo.GetValue(source, null)
            );
        }
    }

}
