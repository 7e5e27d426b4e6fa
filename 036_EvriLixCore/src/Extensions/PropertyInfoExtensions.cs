/*
 * Reflection helpers for properties: reading the JSON name, turning text into a value of the
 * property's type, and fetching an attribute. GetJsonName depends on GetAttribute. Both conversion
 * methods return false instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace EvriLix.Core.Extensions
{
    public static class PropertyInfoExtensions
    {
        public static string GetJsonName(this PropertyInfo value)
        {
            var jsonNameAttribute = value.GetAttribute<JsonPropertyAttribute>();
            var jsonName = jsonNameAttribute?.PropertyName;
            
            // A missing attribute, or one with a null or blank PropertyName, falls back to the CLR
            // property name.
            if (string.IsNullOrWhiteSpace(jsonName))
            {
                jsonName = value.Name;
            }

            return jsonName;
        }

        public static bool Convert(this PropertyInfo input, string valueToConvert,
            out object value)
        {
            value = null;

            try
            {
                var converter = TypeDescriptor.GetConverter(input.PropertyType);
                if (converter != null)
                {
                    // This takes plain text, so "42" becomes 42 for an int property. A failed
                    // parse such as "abc" lands in the catch and leaves value null.
                    value = converter.ConvertFromString(valueToConvert);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool Deserialize(this PropertyInfo input, string value,
            out object outputValue)
        {
            outputValue = null;

            try
            {
                // Unlike Convert, the input must be JSON, so a string property needs the quoted
                // text "\"abc\"".
                outputValue = JsonConvert.DeserializeObject(value, input.PropertyType);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static T GetAttribute<T>(this PropertyInfo value)
            where T : Attribute
        {
            // Passing false skips attributes inherited from base declarations, and the first match
            // wins.
            return value.GetCustomAttributes(false).OfType<T>().FirstOrDefault();
        }
    }
}
