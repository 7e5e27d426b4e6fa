using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Helpers;

/// <summary>
/// Safe conversion for file timestamps.
/// Addresses issues with OS reporting incorrect times or impossible file time. Occurrences:
/// <list type="bullet">
///     <item><description>
/// System time set to 9000-01-01, causing NullReferenceException inside BCL
///     </description></item>
///     <item><description>
/// <c>ArgumentOutOfRangeException</c> reading last written time.
///     </description></item>
///     <item><description>
/// <c>ArgumentOutOfRangeException</c> setting creation time.
///     </description></item>
/// </list>
/// </summary>
public static class SafeFileTime
{
    /// <summary>
    /// Returned on failure so callers get a defined value instead of an exception.
    /// </summary>
    public static readonly DateTime UtcMinValue = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

    /// <summary>
    /// Returns false for out-of-range file times rather than throwing.
    /// </summary>
    public static bool TryFromFileTimeUtc(long fileTime, out DateTime result)
    {
        try
        {
            result = DateTime.FromFileTimeUtc(fileTime);
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            result = UtcMinValue;
            return false;
        }
    }

    /// <summary>
    /// Tries to read a time stamp from a file property
    /// </summary>
    /// <param name="read">Function to read and convert the file time stamp, e.g. () => file.GetLastWriteTimeUtc()</param>
    /// <param name="result">Time stamp read from the file or invalid value if it can't be represented</param>
    /// <returns>Whether time stamp could be read and represented by <c>DateTime</c></returns>
    public static bool TryRead(Func<DateTime> read, out DateTime result)
    {
        // Only ArgumentOutOfRangeException is caught; any other error thrown by read reaches the
        // caller.
        try
        {
            result = read();
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            result = UtcMinValue;
            return false;
        }
    }
}
