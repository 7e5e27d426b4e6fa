using Newtonsoft.Json;
using System;

namespace FeatureConfig.Core.Model.Dto
{
    /// <summary>
    /// Reads a whole number that fits into int as an int, so that a value of type "int" can be
    /// cast to int when it is read; larger numbers stay Int64 for the range check to reject.
    /// </summary>
    public class SettingValueConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(object);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer && reader.Value is long value && value >= int.MinValue && value <= int.MaxValue)
            {
                return (int)value;
            }

            return serializer.Deserialize(reader);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
