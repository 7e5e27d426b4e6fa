using EvriLix.Shared.Data;

namespace EvriLix.Encryption;

/// <summary>
/// A stream that hashes what is written (copied) into it and keeps none of it.
/// </summary>
public sealed class ContentHashingStream : Stream
{
    private readonly ContentHasher _hasher;
    private long _length;

    public ContentHashingStream(HashType hashType)
    {
        _hasher = ContentHasher.Create(hashType);
    }

    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => _length;

    public override long Position
    {
        get => _length;
        set => throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        _hasher.AppendData(buffer, offset, count);
        _length += count;
    }

    public byte[] GetHashAndReset()
    {
        _length = 0;
        return _hasher.GetHashAndReset();
    }

    public override void Flush()
    {
    }

    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _hasher.Dispose();
        }

        base.Dispose(disposing);
    }
}
