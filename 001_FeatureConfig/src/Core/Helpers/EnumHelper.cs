using System;
using System.ComponentModel;
using System.Reflection;

namespace FeatureConfig.Core.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// The member of enum T (or T?) whose Description equals the text, ignoring case; the
        /// default value (0) when none does.
        /// </summary>
        public static T GetEnumValueByDescription<T>(this string description)
        {
            var enumType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = field.GetCustomAttribute<DescriptionAttribute>();
                if (attribute != null && string.Equals(attribute.Description, description, StringComparison.OrdinalIgnoreCase))
                {
                    return (T)field.GetValue(null);
                }
            }

            return default;
        }
    }
}
