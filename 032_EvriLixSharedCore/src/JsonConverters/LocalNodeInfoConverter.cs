using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Core.JsonConverters;

/// <summary>
/// A node's local info (its file id, held in a field that the serializer does not see) as <c>{"FileId":123}</c>.
/// </summary>
public class LocalNodeInfoConverter : JsonConverter<LocalNodeInfo>
{
    private const string FileIdName = nameof(LocalNodeInfo.FileId);

    public override LocalNodeInfo Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        if (document.RootElement.ValueKind != JsonValueKind.Object
            || !document.RootElement.TryGetProperty(FileIdName, out var fileId)
            || !fileId.TryGetInt64(out var id))
        {
            throw new JsonException($"A local node info needs a numeric {FileIdName}.");
        }

        return new LocalNodeInfo { FileId = (FileId)id };
    }

    public override void Write(Utf8JsonWriter writer, LocalNodeInfo value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteNumber(FileIdName, (long)value.FileId);
        writer.WriteEndObject();
    }
}
