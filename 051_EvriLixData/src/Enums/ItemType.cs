/*
 * Lists the item kinds. StringEnumConverter writes them to JSON as their lowercase EnumMember
 * strings, not as numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriLix.Data.Enums {

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ItemType {
        /// <summary>
        /// Numbering starts at 1, so Folder is 2 and default(ItemType), 0, names no member.
        /// </summary>
        [EnumMember(Value = "item")]
        Item = 1,
        [EnumMember(Value = "folder")]
        Folder,
        [EnumMember(Value = "option")]
        Option,
        [EnumMember(Value = "locker")]
        Locker,
        [EnumMember(Value = "container")]
        Container,
        [EnumMember(Value = "secret")]
        SECRET,
        [EnumMember(Value = "identity")]
        IDENTITY,
    }
}
