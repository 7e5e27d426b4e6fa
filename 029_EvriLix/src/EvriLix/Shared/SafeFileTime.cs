/*
 * Converts or reads DateTime values without letting an ArgumentOutOfRangeException escape,
 * returning false and UTC DateTime.MinValue instead.
 */
namespace EvriLix.Shared;

public static class SafeFileTime
{
    public static readonly DateTime UtcMinValue =
        DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

    public static bool TryFromFileTimeUtc(long fileTime, out DateTime result)
    {
        try
        {
            // Negative file times, such as -1, are out of range and take the catch path.
            result = DateTime.FromFileTimeUtc(fileTime);
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            result = UtcMinValue;
            return false;
        }
    }

    public static bool TryRead(Func<DateTime> read, out DateTime result)
    {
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
