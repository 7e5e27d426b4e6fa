namespace Melranex.Communication.Ipc.AutoFac.Annotations
{
    /// <summary>
    /// Lifetime of a registered IPC service.
    /// </summary>
    public enum RegisterType
    {
        Singleton,
    }

    /// <summary>
    /// The group of services a registration joins.
    /// </summary>
    public enum RegisterWith
    {
        BakgroundWrappers,
    }
}
