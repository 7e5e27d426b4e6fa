/*
 * Holds the file operations a handler requests and whether deletion is wanted.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

#nullable enable

internal class ReconcilerHandlerResult
{
    public required FileOperationRequest[] OperationRequests { get; set; }

    public bool ShouldDelete { get; set; }
}
