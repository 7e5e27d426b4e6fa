using System;
using Newtonsoft.Json;
using static Sodium.Utilities;

namespace EvriLix.SystemBase.Json
{
    /// <summary>
    /// Writes byte arrays as Base64 text of the given variant, and reads them back.
    /// </summary>
    public class JsonBase64Converter : JsonConverter<byte[]>
    {
        private readonly Base64Variant _variant;

        public JsonBase64Converter(Base64Variant variant)
        {
            _variant = variant;
        }

        public override byte[] ReadJson(JsonReader reader, Type objectType, byte[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : Base64ToBinary((string)reader.Value, string.Empty, _variant);
        }

        public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer)
        {
            writer.WriteValue(BinaryToBase64(value, _variant));
        }
    }
}
