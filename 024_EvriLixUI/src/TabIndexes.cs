/*
 * Zero-based tab positions for five tabs, from MainSettings to Appearance.
 */
namespace EvriLix.UI;

internal static class TabIndexes
{
    public const int MainSettings = 0;
    public const int Account = 1;
    public const int Settings = 2;
    public const int Security = 3;
    public const int Appearance = 4;
}
