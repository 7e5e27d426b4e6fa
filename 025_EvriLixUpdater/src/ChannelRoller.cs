/*
 * Chooses an update channel at random by weight. PickChannel draws a number and walks
 * _channelToWeightMap, adding each weight as a percentage until the running total reaches that
 * number. UpdateChannel wraps a channel name and converts implicitly to that string.
 */
namespace EvriLix.Updater;

internal static class ChannelRoller
{
    private static readonly Random _random = new Random();
    private static readonly List<(UpdateChannel Channel, double Weight)> _channelToWeightMap =
        [
            (UpdateChannel.CHANNEL_1, .01),
            (UpdateChannel.CHANNEL_4, .04),
            (UpdateChannel.CHANNEL_5, .05),
            (UpdateChannel.CHANNEL_23, .23),
            (UpdateChannel.CHANNEL_33, .33),
            (UpdateChannel.DEFAULT, .34),
        ];

    public static UpdateChannel PickChannel()
    {
        // Next excludes its upper bound, so pickPoint runs from 1 to 99. The running totals are 1,
        // 5, 10, 33, 66 and 100. For example, a pick of 7 passes 1 and 5 and stops at 10, giving
        // CHANNEL_5, while picks of 67 to 99 give DEFAULT.
        double pickPoint = _random.Next(1, 100);

        double accumulation = 0;

        foreach (var (channel, weight) in _channelToWeightMap)
        {
            accumulation += weight * 100;

            if (accumulation >= pickPoint)
            {
                return channel;
            }
        }
        return UpdateChannel.DEFAULT;
    }
}

internal class UpdateChannel
{
    /// <summary>
    /// Each read builds a new instance and no equality is defined, so compare Value rather than the
    /// objects. CHANNEL_BETA is not in the weight list, so PickChannel never returns it.
    /// </summary>
    public static UpdateChannel DEFAULT { get { return new UpdateChannel("default"); } }
    public static UpdateChannel CHANNEL_1 { get { return new UpdateChannel("channel-1"); } }
    public static UpdateChannel CHANNEL_4 { get { return new UpdateChannel("channel-4");} }
    public static UpdateChannel CHANNEL_5 { get { return new UpdateChannel("channel-5");} }
    public static UpdateChannel CHANNEL_23 { get { return new UpdateChannel("channel-23");} }
    public static UpdateChannel CHANNEL_33 { get { return new UpdateChannel("channel-33");} }
    public static UpdateChannel CHANNEL_BETA { get { return new UpdateChannel("channel-beta");} }

    private UpdateChannel(string value)
    {
        Value = value;
    }
    public string Value { get; private set; }

    public static implicit operator string(UpdateChannel value)
    {
        return value.Value;
    }
}
