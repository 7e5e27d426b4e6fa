using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Models;

/// <summary>
/// Holds the result of reconciling a file. Used collaterally by the reconciliation engine to determine what to do with the file.
/// </summary>
internal class ReconcilerHandlerResult
{
    /// <summary>
    /// Determines which file operations to perform (if any).
    /// </summary>
    public required FileOperationRequest[] OperationRequests { get; set; }

    /// <summary>
    /// Indicates that the file must be deleted from the cloud.
    /// </summary>
    public bool ShouldDelete { get; set; }
}
