using System;

namespace EvriLix.Core.Functional.Helpers
{
    public static class ArrayHelper
    {
        /// <summary>
        /// One new array: the items of the first, then those of the second.
        /// </summary>
        public static T[] ConcatArrays<T>(T[] first, T[] second)
        {
            var result = new T[first.Length + second.Length];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }
    }
}
