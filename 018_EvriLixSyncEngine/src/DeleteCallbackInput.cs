/*
 * Carries delete callback data into an operation, exposes it as the callback to acknowledge, and
 * prints its path.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal record DeleteCallbackInput : OperationInput, IAckRequiredInput
{
    public required CallbackData<DeleteCallbackParameters> CallbackData;
    CallbackData IAckRequiredInput.CallbackDataToAck => CallbackData;
    public override string ToString() => CallbackData.Path.ToString();
}
