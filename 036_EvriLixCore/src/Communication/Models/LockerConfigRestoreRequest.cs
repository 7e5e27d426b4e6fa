namespace EvriLix.Core.Communication.Models;

using System;

using Newtonsoft.Json;

using EvriLix.Data.Lockers;

/// <summary>
/// Represents a request for restoring the config locker
/// </summary>
public class LockerConfigRestoreRequest
{
    /// <summary>
    /// Contains Config Locker to be restored
    /// </summary>
    public Locker Locker { get; set; }

    /// <summary>
    /// Locker container Guid
    /// </summary>
    public Guid ContainerGuid { get; set; }

    /// <summary>
    /// Indicates whether the Config Locker should be overwritten
    /// </summary>
    public bool Overwrite { get; set; }

    /// <summary>
    /// Restore request for the config locker; Overwrite decides whether an existing config locker
    /// is replaced.
    /// </summary>
    public LockerConfigRestoreRequest(Locker locker, Guid containerGuid, bool overwrite)
    {
        Locker = locker;
        ContainerGuid = containerGuid;
        Overwrite = overwrite;
    }
}
