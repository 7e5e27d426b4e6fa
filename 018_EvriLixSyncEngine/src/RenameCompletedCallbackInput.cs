/*
 * Carries rename-completion callback data into an operation without acknowledgement, printing the
 * item's new path.
 */
namespace EvriLix.SyncEngine;

using EvriLix.Shared.Data;

internal record RenameCompletedCallbackInput : OperationInput
{
    public required CallbackData<RenameCompletionCallbackParameters> CallbackData;

    public override string ToString() => CallbackData.Path.ToString();
}
