/*
 * Tab positions in the settings view, numbered from zero, from main settings through appearance.
 */
namespace EvriLix.UI.Settings.ViewModels;

internal static class TabIndexes
{
    public const int MainSettings = 0;
    public const int Account = 1;
    public const int Settings = 2;
    public const int Security = 3;
    public const int Appearance = 4;
}
