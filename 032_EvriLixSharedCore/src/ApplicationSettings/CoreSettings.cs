using System;
using System.Reflection;

namespace EvriLix.Shared.Core.ApplicationSettings;

public static class CoreSettings
{
    public static readonly Version Version = Assembly.GetExecutingAssembly().GetName().Version ??
                                             new Version(1, 0, 0, 0);

    public static readonly Version CurrentSyncRootVersion = new(6, 0);
    /// <summary>
    /// The V4 sync root currently starts at, and stays at, version 7.0.
    /// </summary>
    public static readonly Version CurrentSyncRootVersionForV4 = new(7, 0);
    public static readonly Version FirstRootVersionForV4 = new(7, 0);
}
