using System;
using System.Collections.Generic;
using System.Text;

namespace EvriLix.Core.Extensions
{
    public static class ArrayExtensions
    {
        public static string ToBase64(this byte[] bytes) => System.Convert.ToBase64String(bytes);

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

        /// <summary>
        /// A new array of the <paramref name="length"/> items that start at <paramref name="offset"/>.
        /// </summary>
        public static T[] Copy<T>(this T[] array, int offset, int length)
        {
            var copy = new T[length];
            Array.Copy(array, offset, copy, 0, length);
            return copy;
        }

        /// <summary>
        /// Each item converted, into a new array of the same length and order.
        /// </summary>
        public static TResult[] Convert<T, TResult>(this T[] array, Func<T, TResult> converter) => Array.ConvertAll(array, x => converter(x));

        public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);

        /// <summary>
        /// The bytes read as UTF-8 text.
        /// </summary>
        public static string ToUTF8StringValue(this byte[] bytes) => Encoding.UTF8.GetString(bytes);

        /// <summary>
        /// The bytes as Base64 text, the form that Base64ToBinary reads back.
        /// </summary>
        public static string ToStringValue(this byte[] bytes) => System.Convert.ToBase64String(bytes);

        /// <summary>
        /// The bytes as lower-case hexadecimal text, two digits a byte.
        /// </summary>
        public static string ToHexStringValue(this byte[] bytes) => System.Convert.ToHexStringLower(bytes);

        /// <summary>
        /// The bytes read as UTF-8 JSON into a <typeparamref name="T"/>, with the property names that the resolver maps.
        /// </summary>
        public static T Deserialize<T>(this byte[] bytes, Newtonsoft.Json.Serialization.IContractResolver resolver) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes),
                new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = resolver });
    }
}
