using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Core.JsonConverters;

/// <summary>
/// Writes and reads an enum as the <see cref="EnumMemberAttribute.Value"/> of its member, or the member's name
/// where it has none. Reading ignores case; an unknown string throws a <see cref="JsonException"/>.
/// </summary>
public class JsonStringEnumMemberConverter<TEnum> : JsonConverter<TEnum> where TEnum : struct, Enum
{
    private static readonly Dictionary<TEnum, string> Names = new();
    private static readonly Dictionary<string, TEnum> Values = new(StringComparer.OrdinalIgnoreCase);

    static JsonStringEnumMemberConverter()
    {
        foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            var value = (TEnum)field.GetValue(null)!;
            var name = field.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? field.Name;
            Names.TryAdd(value, name);
            Values.TryAdd(name, value);
        }
    }

    public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var text = reader.TokenType == JsonTokenType.String ? reader.GetString() : null;
        if (text != null && Values.TryGetValue(text, out var value))
            return value;

        throw new JsonException($"`{text}` is no value of {typeof(TEnum).Name}.");
    }

    public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(Names.TryGetValue(value, out var name) ? name : value.ToString());
    }
}
