/*
 * Carries validate-data callback data as an operation input. Through IAckRequiredInput it exposes
 * that same callback as the one to acknowledge, and ToString shows only the path.
 */
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;

internal record ValidateDataInput : OperationInput, IAckRequiredInput
{
    public required CallbackData<ValidateDataCallbackParameters> CallbackData;
    public override string ToString() => CallbackData.Path.ToString();
    CallbackData IAckRequiredInput.CallbackDataToAck => CallbackData;

    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("CallbackData = ");
        builder.Append(CallbackData);
        return true;
    }
}
