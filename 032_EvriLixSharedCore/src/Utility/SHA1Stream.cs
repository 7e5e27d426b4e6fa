using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Core.Utility;

/// <summary>
/// Reads through to <paramref name="inner"/> and hashes what passes. Once a read reaches the end,
/// <see cref="Hash"/> holds the SHA-1 of all the bytes read, as upper-case hex; until then it is empty.
/// </summary>
public sealed class SHA1Stream(Stream inner) : Stream
{
    private readonly IncrementalHash _sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);

    public string Hash { get; private set; } = string.Empty;

    public override bool CanRead => inner.CanRead;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => inner.Length;

    public override long Position
    {
        get => inner.Position;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer) => Hashed(buffer, inner.Read(buffer));

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        var read = await inner.ReadAsync(buffer, cancellationToken);
        return Hashed(buffer.Span, read);
    }

    private int Hashed(ReadOnlySpan<byte> buffer, int read)
    {
        if (read > 0)
            _sha1.AppendData(buffer[..read]);
        else if (buffer.Length > 0 && Hash.Length == 0)
            Hash = Convert.ToHexString(_sha1.GetHashAndReset());

        return read;
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void Flush() { }
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _sha1.Dispose();
            inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
