using EvriLix.Shared.Contracts.Core;

namespace EvriLix.Shared.Services;

/// <summary>
/// Production fallback implementation of <see cref="IDebugService"/>.
///
/// All flags are off and setters are no-ops.
/// </summary>
internal class NoOpDebugService : IDebugService
{
    /// <inheritdoc />
    public bool ResetMarksOnUnlock
    {
        get => false;
        set { /* no-op in production */ }
    }

    /// <inheritdoc />
    public bool ExportRemoteOnUnlock
    {
        get => false;
        set { /* no-op in production */ }
    }

    /// <inheritdoc />
    public Task OnUnlock()
    {
        return Task.CompletedTask;
    }
}
