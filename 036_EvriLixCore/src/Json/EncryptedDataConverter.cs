/*
 * Converts EncryptedData to and from a single JSON string holding its bytes in Base64. It uses the
 * variant chosen at construction, which defaults to URL-safe.
 */
using Newtonsoft.Json;

using EvriLix.Data;

using static Sodium.Utilities;

namespace EvriLix.Core.Json
{
    public class EncryptedDataConverter : JsonConverter<EncryptedData>
    {
        private Base64Variant _encodingVariant;

        public EncryptedDataConverter(Base64Variant encodingVariant = Base64Variant.UrlSafe)
        {
            _encodingVariant = encodingVariant;
        }

        public override EncryptedData ReadJson(JsonReader reader, System.Type objectType, EncryptedData existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The token value is cast to string, so this expects a JSON string token and decodes
            // it with the same variant used when writing.
            var value = Base64ToBinary((string)reader.Value, string.Empty, _encodingVariant);
            return new EncryptedData(value);
        }

        public override void WriteJson(JsonWriter writer, EncryptedData value, JsonSerializer serializer)
        {
            writer.WriteValue(BinaryToBase64(value.GetBytes(), _encodingVariant));
        }
    }
}
