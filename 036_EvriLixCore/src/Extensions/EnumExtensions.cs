/*
 * Reads attributes placed on enum members through reflection and turns them into display text,
 * descriptions, serialization names, lookup tables or instances of an associated class.
 * GetAttribute is the shared core. It finds the member whose name matches the value's ToString and
 * returns that member's first attribute of the requested type. The other helpers fall back to the
 * plain name, an empty string or null when no such attribute is found.
 */
using EvriLix.Data.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace EvriLix.Core.Extensions
{
    public static class EnumExtensions
    {
        public static string ToDisplayName(this Enum value) => value.GetAttribute<DisplayAttribute>()?.Name ?? value.ToString();

        public static string ToDescription(this Enum value, bool returnValue = true)
        {
            var description = value.GetAttribute<DescriptionAttribute>()?.Description;
            if (description != null)
            {
                return description;
            }

            // With returnValue set to false, a missing description gives null instead of the
            // member name.
            return returnValue ? value.ToString() : null;
        }

        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            var type = value.GetType();

            // A value that is not a single named member, such as a combined flags value, finds no
            // member here, so the result is null.
            var memInfo = type.GetMember(value.ToString()).FirstOrDefault();

            return memInfo?.GetCustomAttributes(false).OfType<T>().FirstOrDefault();
        }

        public static string GetEnumMemberValue(this Enum value)
        {
            return value.GetAttribute<EnumMemberAttribute>()?.Value?.ToString() ?? string.Empty;
        }

        public static IEnumerable<Attribute> GetEnumMemberAttributes(this Enum value)
        {
            var type = value.GetType();

            var memInfo = type.GetMember(value.ToString()).FirstOrDefault();

            return memInfo?.GetCustomAttributes(false).OfType<Attribute>();
        }

        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static Dictionary<string, T> MakeEnumLUT<T>() where T : Enum
        {
            var dict = new Dictionary<string, T>();
            foreach (var item in GetValues<T>())
            {
                // Add throws if two members share a display name, so display names must be unique
                // across the enum.
                dict.Add(item.ToDisplayName(), item);
            }

            return dict;
        }

        public static string ToLowerFirstChar(this Enum value)
        {
            var str = value.ToString();

            if (string.IsNullOrEmpty(str) || !char.IsUpper(str[0]))
            {
                return str;
            }

            // Only the first character changes; for example, ReadOnly becomes readOnly.
            return char.ToLower(str[0]) + str.Substring(1);
        }

        public static Type GetClassType(this Enum value)
        {
            return value.GetAttribute<ClassTypeAttribute>()?.ClassType;
        }

        public static T GetClassInstance<T>(this Enum value) where T : class
        {
            var classTypeAttribute = value.GetAttribute<ClassTypeAttribute>();
            // The attribute's class needs a public parameterless constructor, and the cast fails
            // if that class is not a T.
            return classTypeAttribute != null ? (T)Activator.CreateInstance(classTypeAttribute.ClassType) : null;
        }
    }
}
