/*
 * Kinds of vault item with fixed numeric values from 0 to 4. The converter attribute on the type
 * and the EnumMember attributes on each member pair every member with a lowercase string such as
 * "request-folder" for JSON.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.JsonConverters;

namespace EvriLix.VaultManager;

[JsonConverter(typeof(JsonStringEnumMemberConverter<ItemType>))]
public enum ItemType
{
    [EnumMember(Value = "item")]
    Item = 0,

    [EnumMember(Value = "folder")]
    Folder = 1,

    [EnumMember(Value = "option")]
    Option = 2,

    [EnumMember(Value = "group")]
    Group = 3,

    [EnumMember(Value = "request-folder")]
    RequestFolder = 4,
}
