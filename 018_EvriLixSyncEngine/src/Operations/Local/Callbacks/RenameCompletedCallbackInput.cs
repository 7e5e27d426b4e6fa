/*
 * Carries rename-completion callback data as an operation input. ToString shows only the callback
 * path, while PrintMembers adds the full CallbackData after any base members.
 */
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;

internal record RenameCompletedCallbackInput : OperationInput
{
    public required CallbackData<RenameCompletionCallbackParameters> CallbackData;
    public override string ToString() => CallbackData.Path.ToString();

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
