using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Zenlelin.Common.Comparers
{
    public class ObjectComparer
    {
        public static bool AreObjectsSame<T>(T obj1, T obj2)
        {
            // One visited set is shared across the whole comparison, so each pair of references
            // is compared at most once.
            var visitedObjects = new HashSet<object>();
            return AreEqual(obj1, obj2, visitedObjects);
        }


        private static bool AreEqual(object obj1, object obj2, HashSet<object> visited)
        {
            if (obj1 == null && obj2 == null)
                return true;
            if (obj1 == null || obj2 == null)
                return false;

            // Only obj1's type is used; obj2 of a different type is read through obj1's properties
            // and GetValue throws if obj2 lacks them.
            Type type = obj1.GetType();

            // Handle primitive types and value types directly
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
                return obj1.Equals(obj2);

            // Avoid cycles
            var pair = Tuple.Create(obj1, obj2);
            if (visited.Contains(pair))
                return true; // Assume equality if this pair was already compared

            visited.Add(pair);

            // If the type is a collection (like List, IEnumerable, etc.), compare elements
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                IEnumerator enumerator1 = ((IEnumerable)obj1).GetEnumerator();
                IEnumerator enumerator2 = ((IEnumerable)obj2).GetEnumerator();

                while (true)
                {
                    bool hasNext1 = enumerator1.MoveNext();
                    bool hasNext2 = enumerator2.MoveNext();

                    if (hasNext1 != hasNext2)
                        return false; // Collections have different lengths

                    if (!hasNext1)
                        break; // End of both collections reached

                    if (!AreEqual(enumerator1.Current, enumerator2.Current, visited))
                        return false; // Element mismatch
                }
                return true;
            }

            // For complex reference types (like classes), compare each property
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexed properties would throw in GetValue without index arguments.
                if (!property.CanRead)
                    continue;

                object value1 = property.GetValue(obj1);
                object value2 = property.GetValue(obj2);

                if (!AreEqual(value1, value2, visited))
                    return false; // Properties are not equal
            }

            return true; // If all properties are equal, then objects are equal
        }
    }
}
