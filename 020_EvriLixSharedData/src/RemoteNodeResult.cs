/*
 * Outcome of a remote node operation: the resulting node, the failure, the path and the success
 * flag, plus NeedsReReconciliation, which defaults to false. The copy constructor carries all five
 * fields into with-expressions.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record RemoteNodeResult
{
    public required Node ResultNode;
    public required Exception Failure;
    public required string FileSystemPath;
    public required bool Success;
    public bool NeedsReReconciliation;

    [SetsRequiredMembers]
    protected RemoteNodeResult(RemoteNodeResult original)
    {
        ResultNode = original.ResultNode;
        Failure = original.Failure;
        FileSystemPath = original.FileSystemPath;
        Success = original.Success;
        NeedsReReconciliation = original.NeedsReReconciliation;
    }

    public RemoteNodeResult()
    {
    }
}
