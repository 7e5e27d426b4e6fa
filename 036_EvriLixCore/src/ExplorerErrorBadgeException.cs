using EvriLix.Shared.Data;

namespace EvriLix.Core;

/// <summary>
/// Setting or clearing the Explorer error badge of a file failed.
/// </summary>
public sealed class ExplorerErrorBadgeException(FileId fileId, bool add, System.Exception innerException)
    : System.Exception($"Could not {(add ? "set" : "clear")} the Explorer error badge on `{fileId}`", innerException)
{
}
