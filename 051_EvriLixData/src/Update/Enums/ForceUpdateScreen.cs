/*
 * Lists force-update screens: Updating, Failed and three restart variants.
 */
namespace EvriLix.Data.Update.Enums
{
    public enum ForceUpdateScreen
    {
        Updating = 0,
        Failed = 1,
        RestartApp = 2,
        RestartAndUpdate = 3,
        RestartDevice = 4
    }
}
