namespace EvriLix.Core.Contracts.Cloud
{
    /// <summary>
    /// The running state of the cloud queue, for the callers that only ask whether sync work is
    /// still going on (the tray menu, its status service, the data cleanup).
    /// </summary>
    public interface ICloudQueueRunner
    {
        bool IsQueueRunning { get; }
    }
}
