using System;
using System.IO;

namespace EvriLix.Shared.Core.Utility;

/// <summary>
/// A write-only stream that hands each write (buffer, offset, count) to <paramref name="write"/>.
/// </summary>
public sealed class ActionStream(Action<byte[], int, int> write) : Stream
{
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

    public override void Write(byte[] buffer, int offset, int count)
    {
        write(buffer, offset, count);
        _written += count;
    }

    public override void Flush() { }
    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
