/*
 * Two application kinds; Desktop and SysTray are aliases with the same values.
 */
namespace EvriLix.Data.Enums
{
    public enum AppType
    {
        MainApp,
        TrayApp,

        Desktop = MainApp,
        SysTray = TrayApp
    }
}
