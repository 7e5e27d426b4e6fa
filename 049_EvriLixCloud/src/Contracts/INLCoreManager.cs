namespace EvriLix.Cloud.Contracts
{
    /// <summary>
    /// The native core's manager: it takes the tray's cloud notifications (sync, onload, offload,
    /// rename, delete, quota, checksum fix) onto the cloud queue. The tray resolves it under this
    /// name so that it is created with the container.
    /// </summary>
    public interface INLCoreManager
    {
    }
}
