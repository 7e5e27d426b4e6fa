using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using R3;

namespace EvriLix.Shared.Core.Utility;

/// <summary>
/// Reads through to <paramref name="inner"/> and reports, after each read, how many bytes have been read so far
/// (an upload's progress when an HTTP content reads it).
/// </summary>
public sealed class ProgressStream(Stream inner) : Stream
{
    private readonly Subject<long> _progress = new();
    private long _bytesRead;

    public Observable<long> Progress => _progress;

    public override bool CanRead => inner.CanRead;
    public override bool CanSeek => inner.CanSeek;
    public override bool CanWrite => false;
    public override long Length => inner.Length;

    public override long Position
    {
        get => inner.Position;
        set => inner.Position = value;
    }

    public override int Read(byte[] buffer, int offset, int count) => Report(inner.Read(buffer, offset, count));

    public override int Read(Span<byte> buffer) => Report(inner.Read(buffer));

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        Report(await inner.ReadAsync(buffer.AsMemory(offset, count), cancellationToken));

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
        Report(await inner.ReadAsync(buffer, cancellationToken));

    private int Report(int read)
    {
        if (read > 0)
            _progress.OnNext(Interlocked.Add(ref _bytesRead, read));

        return read;
    }

    public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
    public override void Flush() => inner.Flush();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            inner.Dispose();

        base.Dispose(disposing);
    }
}
