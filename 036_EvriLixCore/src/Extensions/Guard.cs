using System;
using System.Collections;
using System.Security;
using EvriLix.Core.Helpers;

namespace EvriLix.Core.Extensions
{
    /// <summary>
    /// Argument checks: each throws when its rule does not hold.
    /// </summary>
    public static class Guard
    {
        public static void NotNull(this object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void ArgumentNotNull(object value, string name) => NotNull(value, name);

        public static void NotNullOrEmpty(string value, string name) => NotEmpty(value, name);

        public static void NotEmpty(string value, string name, string message = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(message ?? $"{name} must not be empty.", name);
            }
        }

        public static void NotEmpty(SecureString value, string name)
        {
            if (value == null || value.Length == 0)
            {
                throw new ArgumentException($"{name} must not be empty.", name);
            }
        }

        public static void NotEmpty(ICollection value, string name)
        {
            if (value == null || value.Count == 0)
            {
                throw new ArgumentException($"{name} must not be empty.", name);
            }
        }

        public static void IsFalse(bool condition, string message)
        {
            if (condition)
            {
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Unlike the checks above, answers instead of throwing.
        /// </summary>
        public static bool IsValidEmail(string email) => RegexHelper.IsValidEmail(email);
    }
}
