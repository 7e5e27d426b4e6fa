/*
 * Picks an update channel at random, using the weights in a fixed table as probabilities.
 */
using System;
using System.Collections.Generic;

using EvriLix.Updater.Models;

namespace EvriLix.Updater.Helpers;

internal static class ChannelRoller
{
    private static readonly Random _random = new();

    private static readonly List<(UpdateChannel, double)> _channelToWeightMap = [
        (UpdateChannel.CHANNEL_1, 0.01),
        (UpdateChannel.CHANNEL_4, 0.04),
        (UpdateChannel.CHANNEL_5, 0.05),
        (UpdateChannel.CHANNEL_23, 0.23),
        (UpdateChannel.CHANNEL_33, 0.33),
        (UpdateChannel.DEFAULT, 0.34)
    ];

    public static UpdateChannel PickChannel()
    {
        // Next's upper bound is exclusive, so pick is always between 1 and 99.
        var pick = _random.Next(1, 100);
        var accumulatedWeight = (double)0;
        foreach(var (channel, weight) in _channelToWeightMap)
        {
            // Running thresholds are 1, 5, 10, 33, 66 and 100; for example, pick 7 passes 1 and 5
            // and returns CHANNEL_5, while 67 to 99 give DEFAULT.
            accumulatedWeight += weight * 100;
            if (accumulatedWeight >= pick)
            {
                return channel;
            }
        }

        return UpdateChannel.DEFAULT;
    }
}
