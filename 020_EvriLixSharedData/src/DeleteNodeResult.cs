/*
 * Outcome of a node deletion: the success flag, the file system path and the failure. The copy
 * constructor carries all three into with-expressions.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record DeleteNodeResult
{
    public required Exception Failure;
    public required string FileSystemPath;
    public required bool Success;

    [SetsRequiredMembers]
    protected DeleteNodeResult(DeleteNodeResult original)
    {
        Failure = original.Failure;
        FileSystemPath = original.FileSystemPath;
        Success = original.Success;
    }

    public DeleteNodeResult()
    {
    }
}
