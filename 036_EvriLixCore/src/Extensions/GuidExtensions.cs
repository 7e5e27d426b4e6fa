using System;

namespace EvriLix.Core.Extensions
{
    public static class GuidExtensions
    {
        public static bool IsEmpty(this Guid value) => value == Guid.Empty;

        public static bool IsEmpty(this Guid? value) => value == null || value == Guid.Empty;

        public static bool IsNotEmpty(this Guid value) => value != Guid.Empty;

        public static string ToStringOrNullIfEmpty(this Guid value) => value == Guid.Empty ? null : value.ToString();

        public static bool IsNullOrEmpty<T>(this T[] array) => array == null || array.Length == 0;
    }
}
