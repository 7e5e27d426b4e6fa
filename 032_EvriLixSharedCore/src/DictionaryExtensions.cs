using System.Collections.Generic;

namespace EvriLix.Shared.Core
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Example usage:
        /// <code>
        ///    var dictionary = new Dictionary&lt;int, string&gt;
        ///    {
        ///        { 1, "one" },
        ///    };
        ///
        ///    dictionary.RenameKey(1, 2);
        /// </code>
        /// </summary>
        public static void RenameKey<TKey, TValue>(
            this IDictionary<TKey, TValue> dic,
            TKey fromKey, TKey toKey)
        {
            var value = dic[fromKey];
            dic.Remove(fromKey);
            dic[toKey] = value;
        }
    }
}
