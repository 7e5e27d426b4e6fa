using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local;

/// <summary>
/// CallbackData is null for proactive hydration; HydrateOperation uses that to choose between the
/// callback and proactive paths.
/// </summary>
internal record HydrateInput : LocalOperationInput
{
    public CallbackData<FetchDataCallbackParameters>? CallbackData;

    public override string ToString()
    {
        return this.CallbackData?.Path ?? this.FileId.Value.ToString();
    }
}

internal record ProactiveHydrateInput : HydrateInput;

/// <summary>
/// Requires a callback and exposes it for acknowledgement, so the callback path always has
/// something to answer.
/// </summary>
internal record CallbackHydrateInput : HydrateInput, IAckRequiredInput
{
    public required new CallbackData<FetchDataCallbackParameters> CallbackData
    {
        // Non-null because the required init always sets it.
        get => base.CallbackData!;
        init => base.CallbackData = value;
    }

    CallbackData IAckRequiredInput.CallbackDataToAck => this.CallbackData;

    public override string ToString()
    {
        return this.CallbackData.Path;
    }
}
