/*
 * Reads enums like StringEnumConverter but falls back to a fixed default value when the JSON
 * cannot be parsed. It only claims enum types in which that default is a defined value.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriLix.Core.Json
{
    public class SafeStringToEnumConverter : StringEnumConverter
    {
        private readonly int _defaultValue;

        public SafeStringToEnumConverter()
        {
        }

        public SafeStringToEnumConverter(int defaultValue)
        {
            _defaultValue = defaultValue;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch
            {
                // The default is parsed from its number as text, so 3 becomes "3" and maps to the
                // member whose value is 3. The parameterless constructor leaves the default at 0.
                return Enum.Parse(objectType, $"{_defaultValue}");
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return base.CanConvert(objectType) && objectType.GetTypeInfo().IsEnum && Enum.IsDefined(objectType, _defaultValue);
        }
    }
}
