/*
 * Wraps an update channel's string name and converts implicitly to that string.
 */
namespace EvriLix.Updater.Models;

internal class UpdateChannel
{
    private UpdateChannel(string value) => Value = value;

    /// <summary>
    /// Each getter builds a new object, so two reads are different references; compare Value, not
    /// the objects.
    /// </summary>
    public static UpdateChannel DEFAULT { get => new("default"); }
    public static UpdateChannel CHANNEL_1 { get => new("channel-1"); }
    public static UpdateChannel CHANNEL_4 { get => new("channel-4"); }
    public static UpdateChannel CHANNEL_5 { get => new("channel-5"); }
    public static UpdateChannel CHANNEL_23 { get => new("channel-23"); }
    public static UpdateChannel CHANNEL_33 { get => new("channel-33"); }
    public static UpdateChannel CHANNEL_BETA { get => new("channel-beta"); }

    public string Value { get; private set; }

    public static implicit operator string(UpdateChannel value)
    {
        return value.Value;
    }
}
