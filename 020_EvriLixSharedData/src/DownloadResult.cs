/*
 * Outcome of a download. Path, failure and success are required, while TransferCompleted defaults
 * to false. The copy constructor copies all four fields, so with-expressions keep
 * TransferCompleted.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record DownloadResult
{
    public required string FileSystemPath;
    public required Exception Failure;
    public required bool Success;
    public bool TransferCompleted;

    [SetsRequiredMembers]
    protected DownloadResult(DownloadResult original)
    {
        FileSystemPath = original.FileSystemPath;
        Failure = original.Failure;
        Success = original.Success;
        TransferCompleted = original.TransferCompleted;
    }

    public DownloadResult()
    {
    }
}
