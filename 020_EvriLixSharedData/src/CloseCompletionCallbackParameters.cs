using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Parameters of a close-completion callback: whether the closed file was deleted.
/// </summary>
public sealed record CloseCompletionCallbackParameters
{
    public CloseCompletionFlags Flags;

    [Flags]
    public enum CloseCompletionFlags
    {
        None,
        Deleted,
    }
}
