/*
 * Upload job state: chunks, thumbnail data, encryption values and resulting object ids, plus an
 * upload status stream from which progress is derived.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Linq;

namespace EvriLix.JobsModule.Models.Jobs;

public class UploadJob : Job, IJobForExistingFile
{
    private readonly BehaviorSubject<UploadJobStatus> _uploadStatus = new(UploadJobStatus.NotStarted);

    public FileChunk[] ChunksToUpload { get; set; } = [];
    public ThumbnailUploadData ThumbnailUploadData { get; } = new();

    public string? UploadId { get; set; }
    public required long Size { get; init; }
    public required long ModTime { get; init; }
    public required bool IsFile { get; init; }

    /// <summary>
    /// Nonce, Secret and Checksum start null despite non-nullable types, so they must be assigned
    /// before being read.
    /// </summary>
    public byte[] Nonce { get; set; } = null!;
    public byte[]? Tag { get; set; }
    public byte[] Secret { get; set; } = null!;

    public Guid? FormerObjectId { get; set; }
    public Guid? UploadedObjectId { get; set; }

    public string Checksum { get; set; } = null!;
    public long Usn { get; set; }
    /// <summary>
    /// Emits nothing until status is Split, then divides the sum of every chunk's latest uploaded
    /// bytes by Size, e.g. 250 + 250 of 1000 gives 0.5; an empty file reports 1. A subscriber
    /// arriving after Uploaded sees no progress.
    /// </summary>
    public Observable<double> UploadProgress => _uploadStatus
        .Where(s => s == UploadJobStatus.Split)
        .SelectMany(_ => Observable.CombineLatest(ChunksToUpload.Select(c => c.UploadedBytes.AsObservable())).Select(l => Size == 0 ? 1 : l.Sum() / (double)Size));
    public Observable<UploadJobStatus> UploadStatus => _uploadStatus.AsObservable();

    public override JobType Type => JobType.Upload;

    public void SetChunksWithNotify(FileChunk[] chunks)
    {
        // Chunks are assigned before Split is published because UploadProgress reads
        // ChunksToUpload when it sees Split.
        ChunksToUpload = chunks;
        _uploadStatus.OnNext(UploadJobStatus.Split);
    }

    public void SignalUploadComplete() => _uploadStatus.OnNext(UploadJobStatus.Uploaded);
}
