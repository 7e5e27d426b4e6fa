/*
 * Shared updater constants: the app name, a 30-second request timeout, a 10-minute heartbeat and
 * an hourly background-check interval.
 */
namespace EvriLix.Updater;

internal static class UpdaterConstants
{
    public const string APP_NAME = "EvriLixEvolution";

    public static readonly TimeSpan RequestTimeOut = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan HeartBeatInterval = TimeSpan.FromMinutes(10);
    public static readonly TimeSpan BackgroundUpdateCheckInterval = TimeSpan.FromHours(1);
}
