/*
 * Carries delete-completion callback data into an operation, needing no acknowledgement, and
 * prints its path.
 */
namespace EvriLix.SyncEngine;

using EvriLix.Shared.Data;

internal record DeleteCompletedCallbackInput : OperationInput
{
    public required CallbackData CallbackData;
    public override string ToString() => CallbackData.Path.ToString();
}
