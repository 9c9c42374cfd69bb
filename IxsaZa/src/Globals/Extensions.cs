using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxsaZa.Globals
{
    public static class Extensions
    {
        /// <summary>
        /// The [Description] text of an enum member, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// The index of the first element that matches, or -1.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// A new array holding the source followed by the given items; a null source counts as empty.
        /// </summary>
        public static T[] Add<T>(this IEnumerable<T> source, params T[] items)
        {
            return (source ?? Enumerable.Empty<T>()).Concat(items).ToArray();
        }

        /// <summary>
        /// Reads a public property by name; null when the object or the property is missing.
        /// </summary>
        public static object GetValue(this object obj, string propertyName)
        {
            return obj?.GetType().GetProperty(propertyName)?.GetValue(obj, null);
        }
    }
}
