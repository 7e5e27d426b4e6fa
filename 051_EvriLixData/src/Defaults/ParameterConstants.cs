/*
 * Holds the command-line argument string for launching the main app.
 */
namespace EvriLix.Data.Defaults
{
    public static class ParameterConstants
    {
        public const string LAUNCH_MAIN_APP_PARAMETER = "--launchMainApp";
    }
}
