/*
 * Holds one upload's size, chunks, nonce, tag, secret, object ids and checksum, and tracks its
 * phase in a status subject from which progress is derived.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

public class UploadJob : Job, IJobForExistingFile
{
    /// <summary>
    /// Starts at PreparingBatch and replays the current phase, so late subscribers to UploadStatus
    /// or UploadProgress still see it.
    /// </summary>
    private readonly BehaviorSubject<UploadJobStatus> _uploadStatus = new(UploadJobStatus.PreparingBatch);

    public FileChunk[] ChunksToUpload { get; set; } = [];

    public ThumbnailUploadData ThumbnailUploadData { get; } = new();

    public string UploadId { get; set; }

    public required long Size { get; init; }

    public required long ModTime { get; init; }

    public required bool IsFile { get; init; }

    public byte[] Nonce { get; set; }

    public byte[] Tag { get; set; }

    public byte[] Secret { get; set; }

    public Guid? FormerObjectId { get; set; }

    public Guid? UploadedObjectId { get; set; }

    public string Checksum { get; set; }

    public long Usn { get; set; }

    // Emits a double value between 0 and 1 representing the uploading progress
    public Observable<double> UploadProgress =>
        _uploadStatus
            .Where(s => s == UploadJobStatus.Uploading)
            .SelectMany(_ =>
                Observable.CombineLatest(
                    ChunksToUpload
                        .Select(c => c.UploadedBytes.AsObservable()))
                    .Select(l => Size == 0 ? 1.0 : l.Sum() / (double)Size));

    public Observable<UploadJobStatus> UploadStatus => _uploadStatus.AsObservable();

    public override JobType Type => JobType.Upload;

    /// <summary>
    /// Chunks are stored before Uploading is emitted because UploadProgress reads ChunksToUpload
    /// when that value arrives; it then sums the chunks' uploaded bytes over Size, so 300 and 200
    /// of 1000 give 0.5, and a zero Size gives 1.0.
    /// </summary>
    public void SetChunksWithNotify(FileChunk[] chunks)
    {
        ChunksToUpload = chunks;
        _uploadStatus.OnNext(UploadJobStatus.Uploading);
    }

    public void SignalUploadComplete()
    {
        _uploadStatus.OnNext(UploadJobStatus.Uploaded);
    }
}
