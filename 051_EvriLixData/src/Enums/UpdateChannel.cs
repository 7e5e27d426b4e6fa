using System.Runtime.Serialization;

namespace EvriLix.Data.Enums {

    /// <summary>
    /// Numbers match the suffix of each serialized name, e.g. Channel25 is 25 and "channel-25";
    /// values are not contiguous.
    /// </summary>
    public enum UpdateChannel {
        [EnumMember(Value = "default")]
        Default = 0,
        [EnumMember(Value = "channel-1")]
        Channel1 = 1,
        [EnumMember(Value = "channel-5")]
        Channel5 = 5,
        [EnumMember(Value = "channel-10")]
        Channel10 = 10,
        [EnumMember(Value = "channel-25")]
        Channel25 = 25,
        [EnumMember(Value = "channel-50")]
        Channel50 = 50,

        // Stable is the default channel's other name; Invalid marks a channel not yet set.
        Stable = Default,
        Invalid = -1
    }
}
