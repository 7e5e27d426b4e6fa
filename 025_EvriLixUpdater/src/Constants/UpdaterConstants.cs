/*
 * Holds the updater's shared settings: the app name, the request timeout, the heartbeat interval
 * and the hourly background update check interval.
 */
using System;

namespace EvriLix.Updater.Constants;

internal static class UpdaterConstants
{
    public const string APP_NAME = "EvriLixEvolution";
    public static readonly TimeSpan RequestTimeOut = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan HeartBeatInterval = TimeSpan.FromMinutes(10);
    public static readonly TimeSpan BackgroundUpdateCheckInterval = TimeSpan.FromHours(1);
}
