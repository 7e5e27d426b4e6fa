using System;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using R3;

namespace EvriLix.JobsModule.Models.Jobs;

/// <summary>
/// Downloads one byte range of a file, given by RequiredFileOffset and RequiredLength, rather than
/// the whole file.
/// </summary>
public class DownloadJob : Job
{
    public required CallbackInfo CallbackInfo { get; init; }

    /// <summary>
    /// The newly minted remote download URL.
    /// </summary>
    public string? DownloadUrl { get; set; }
    public required long Size { get; init; }

    /// <summary>
    /// Offset of the requested file part in bytes (aka buffer)
    /// </summary>
    public required long RequiredFileOffset { get; init; }

    /// <summary>
    /// Length of the requested buffer in bytes
    /// </summary>
    public required long RequiredLength { get; init; }
    public FileTreeFile? TreeFile { get; set; }
    public BehaviorSubject<double> DownloadProgress { get; } = new(0);
    public Func<double> ProgressDelegate => () => DownloadProgress.Value;
    /// <summary>
    /// The status depends only on whether a URL was set, so any non-null URL counts as
    /// UrlGenerated.
    /// </summary>
    public DownloadJobStatus DownloadStatus => DownloadUrl is not null ? DownloadJobStatus.UrlGenerated : DownloadJobStatus.NotStarted;
    public override JobType Type => JobType.Download;
}
