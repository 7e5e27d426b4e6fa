using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Core.Utility;

/// <summary>
/// Gathers what is written and writes it on to <paramref name="inner"/> in blocks of exactly
/// <paramref name="blockSize"/> bytes, each from the start of one block buffer; the last, shorter block goes when the
/// stream is disposed. A flush passes no partial block on, so that every block but the last keeps its size.
/// </summary>
public sealed class ChunkedWriteStream(Stream inner, int blockSize) : Stream
{
    private readonly byte[] _block = new byte[blockSize];
    private int _filled;
    private long _written;

    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => _written;

    public override long Position
    {
        get => _written;
        set => throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count) => Write(buffer.AsSpan(offset, count));

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        while (!buffer.IsEmpty)
        {
            var taken = Math.Min(buffer.Length, blockSize - _filled);
            buffer[..taken].CopyTo(_block.AsSpan(_filled));
            buffer = buffer[taken..];
            _filled += taken;
            _written += taken;

            if (_filled == blockSize)
                WriteBlock();
        }
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Write(buffer, offset, count);
        return Task.CompletedTask;
    }

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Write(buffer.Span);
        return ValueTask.CompletedTask;
    }

    private void WriteBlock()
    {
        inner.Write(_block, 0, _filled);
        _filled = 0;
    }

    public override void Flush() { }
    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing && _filled > 0)
            WriteBlock();

        base.Dispose(disposing);
    }
}
