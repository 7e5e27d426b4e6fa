/*
 * Converts a timestamp to whole microseconds or nanoseconds since the Unix epoch, starting from
 * the tick count of its distance from the epoch.
 */
using System;

namespace EvriLix.Shared.Core;

public static class DateTimeOffsetExtensions
{
    public static long ToUnixTimeMicroseconds(this DateTimeOffset timestamp)
    {
        // A tick is 100 ns, so the divisor is 10; for example, 25 ticks become 2 µs, truncated
        // toward zero.
        return (timestamp - DateTimeOffset.UnixEpoch).Ticks / (TimeSpan.TicksPerMillisecond / 1000);//https://learn.microsoft.com/en-us/dotnet/api/system.timespan.ticksperms
    }

    public static long ToUnixTimeNanoseconds(this DateTimeOffset timestamp)
    {
        // Each tick is 100 ns, so no precision is lost.
        return (timestamp - DateTimeOffset.UnixEpoch).Ticks * 100;//https://learn.microsoft.com/en-us/dotnet/api/system.timespan.ticksper100nanoseconds
    }
}
