using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Core.JsonConverters;

/// <summary>
/// Bytes as a standard base64 string; a JSON null reads as null.
/// </summary>
public class JsonBase64Converter : JsonConverter<byte[]>
{
    public override byte[]? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return null;

        try
        {
            return Convert.FromBase64String(reader.GetString()!);
        }
        catch (FormatException ex)
        {
            throw new JsonException("The value is no base64 string.", ex);
        }
    }

    public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(Convert.ToBase64String(value));
    }
}
