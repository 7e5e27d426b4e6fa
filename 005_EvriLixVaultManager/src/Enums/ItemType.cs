/*
 * Vault item types serialized as JSON strings: JsonStringEnumMemberConverter uses each member's
 * EnumMember value, such as "request-folder", instead of its number.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core.JsonConverters;

namespace EvriLix.VaultManager.Enums;

[JsonConverter(typeof(JsonStringEnumMemberConverter<ItemType>))]
public enum ItemType
{
    [EnumMember(Value = "item")]
    Item,

    [EnumMember(Value = "folder")]
    Folder,

    [EnumMember(Value = "option")]
    Option,

    [EnumMember(Value = "group")]
    Group,

    [EnumMember(Value = "request-folder")]
    RequestFolder,
}
