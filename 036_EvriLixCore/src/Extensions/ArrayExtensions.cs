using System;
using System.Collections.Generic;
using System.Text;

namespace EvriLix.Core.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// A shallow copy: a new array holding the same items, so the copy can be cleared or
        /// changed without touching the original.
        /// </summary>
        public static T[] Copy<T>(this T[] array)
        {
            var copy = new T[array.Length];
            Array.Copy(array, copy, array.Length);
            return copy;
        }

        public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);

        /// <summary>
        /// The bytes read as UTF-8 text.
        /// </summary>
        public static string ToUTF8StringValue(this byte[] bytes) => Encoding.UTF8.GetString(bytes);
    }
}
