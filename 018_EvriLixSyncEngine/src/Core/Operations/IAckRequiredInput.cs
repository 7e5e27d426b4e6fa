using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Operations;

// Implemented by inputs that must always send CfExecute ACK on any terminal outcome,
// even when data moved elsewhere during the operation (e.g. new file_version mid-hydration).
internal interface IAckRequiredInput
{
    /// <summary>
    /// Ack this callback on every terminal outcome, including failure, or the waiting hydration
    /// request never completes.
    /// </summary>
    CallbackData CallbackDataToAck { get; }
}
