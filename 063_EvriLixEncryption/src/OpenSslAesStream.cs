using System.Buffers.Binary;
using System.Security.Cryptography;

namespace EvriLix.Encryption;

/// <summary>
/// AES-GCM over a stream that is read through: an encryptor yields the ciphertext of the inner stream, a decryptor its
/// plain text. The tag covers all that was read; it is known once the inner stream has been read to its end, and a
/// decryptor then checks it against the one it was given (the same tag as OpenSSL's AES-GCM gives, for any IV length).
/// </summary>
public sealed class OpenSslAesStream : Stream
{
    private const int BlockSize = 16;
    private const int KeystreamBlocks = 1024;

    private readonly Stream _inner;
    private readonly bool _encrypt;
    private readonly byte[]? _expectedTag;
    private readonly Aes _aes;
    private readonly ulong _hHigh;
    private readonly ulong _hLow;
    private readonly byte[] _j0;
    private readonly byte[] _counterBlock = new byte[BlockSize];
    private readonly byte[] _counters = new byte[BlockSize * KeystreamBlocks];
    private readonly byte[] _keystream = new byte[BlockSize * KeystreamBlocks];
    private int _keystreamPosition;
    private int _keystreamLength;
    private readonly byte[] _hashBlock = new byte[BlockSize];
    private int _hashBlockLength;
    private ulong _hashHigh;
    private ulong _hashLow;
    private long _cipherLength;
    private byte[]? _tag;
    private bool _disposed;

    private OpenSslAesStream(Stream inner, CryptoStreamMode mode, byte[] key, byte[] iv, byte[]? expectedTag, bool encrypt)
    {
        ArgumentNullException.ThrowIfNull(inner);
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(iv);
        if (mode != CryptoStreamMode.Read)
        {
            throw new NotSupportedException("Only a stream that is read through is supported.");
        }

        if (iv.Length == 0)
        {
            throw new ArgumentException("The IV is empty.", nameof(iv));
        }

        _inner = inner;
        _encrypt = encrypt;
        _expectedTag = expectedTag;
        _aes = Aes.Create();
        _aes.Key = key;

        var h = _aes.EncryptEcb(new byte[BlockSize], PaddingMode.None);
        _hHigh = BinaryPrimitives.ReadUInt64BigEndian(h);
        _hLow = BinaryPrimitives.ReadUInt64BigEndian(h.AsSpan(8));

        _j0 = new byte[BlockSize];
        if (iv.Length == 12)
        {
            iv.CopyTo(_j0, 0);
            _j0[15] = 1;
        }
        else
        {
            // Any other IV length is hashed into the first counter block, with its length in bits.
            HashBytes(iv);
            FlushHashBlock();
            var lengths = new byte[BlockSize];
            BinaryPrimitives.WriteUInt64BigEndian(lengths.AsSpan(8), (ulong)iv.Length * 8);
            HashBytes(lengths);
            BinaryPrimitives.WriteUInt64BigEndian(_j0, _hashHigh);
            BinaryPrimitives.WriteUInt64BigEndian(_j0.AsSpan(8), _hashLow);
            _hashHigh = _hashLow = 0;
        }

        _j0.CopyTo(_counterBlock, 0);
    }

    /// <summary>The 16-byte tag; null until the inner stream has been read to its end.</summary>
    public byte[]? Tag => _tag is null ? null : (byte[])_tag.Clone();

    public static OpenSslAesStream GetEncryptor(Stream inputStreamAsync, CryptoStreamMode mode, byte[] key, byte[] iv) =>
        new(inputStreamAsync, mode, key, iv, null, encrypt: true);

    public static OpenSslAesStream GetDecryptor(Stream inputStreamAsync, CryptoStreamMode mode, byte[] key, byte[] iv, byte[] tag)
    {
        ArgumentNullException.ThrowIfNull(tag);
        return new(inputStreamAsync, mode, key, iv, tag, encrypt: false);
    }

    public override bool CanRead => !_disposed;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        return Transform(buffer, _inner.Read(buffer));
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        var read = await _inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        return Transform(buffer.Span, read);
    }

    private int Transform(Span<byte> buffer, int read)
    {
        if (read == 0)
        {
            Finish();
            return 0;
        }

        var data = buffer[..read];
        if (!_encrypt)
        {
            HashBytes(data);
        }

        for (var i = 0; i < data.Length; i++)
        {
            if (_keystreamPosition == _keystreamLength)
            {
                NextKeystream();
            }

            data[i] ^= _keystream[_keystreamPosition++];
        }

        if (_encrypt)
        {
            HashBytes(data);
        }

        _cipherLength += read;
        return read;
    }

    private void NextKeystream()
    {
        for (var block = 0; block < KeystreamBlocks; block++)
        {
            var counter = BinaryPrimitives.ReadUInt32BigEndian(_counterBlock.AsSpan(12)) + 1;
            BinaryPrimitives.WriteUInt32BigEndian(_counterBlock.AsSpan(12), counter);
            _counterBlock.CopyTo(_counters, block * BlockSize);
        }

        _aes.EncryptEcb(_counters, _keystream, PaddingMode.None);
        _keystreamPosition = 0;
        _keystreamLength = _keystream.Length;
    }

    private void Finish()
    {
        if (_tag is not null)
        {
            return;
        }

        FlushHashBlock();
        var lengths = new byte[BlockSize];
        BinaryPrimitives.WriteUInt64BigEndian(lengths.AsSpan(8), (ulong)_cipherLength * 8);
        HashBytes(lengths);

        var tag = _aes.EncryptEcb(_j0, PaddingMode.None);
        BinaryPrimitives.WriteUInt64BigEndian(tag, BinaryPrimitives.ReadUInt64BigEndian(tag) ^ _hashHigh);
        BinaryPrimitives.WriteUInt64BigEndian(tag.AsSpan(8), BinaryPrimitives.ReadUInt64BigEndian(tag.AsSpan(8)) ^ _hashLow);
        _tag = tag;

        if (_expectedTag is not null
            && (_expectedTag.Length == 0 || _expectedTag.Length > BlockSize
                || !CryptographicOperations.FixedTimeEquals(tag.AsSpan(0, _expectedTag.Length), _expectedTag)))
        {
            throw new AuthenticationTagMismatchException();
        }
    }

    private void HashBytes(ReadOnlySpan<byte> data)
    {
        while (!data.IsEmpty)
        {
            var take = Math.Min(BlockSize - _hashBlockLength, data.Length);
            data[..take].CopyTo(_hashBlock.AsSpan(_hashBlockLength));
            _hashBlockLength += take;
            data = data[take..];
            if (_hashBlockLength == BlockSize)
            {
                FlushHashBlock();
            }
        }
    }

    /// <summary>Folds the gathered block, zero-padded, into the GHASH value.</summary>
    private void FlushHashBlock()
    {
        if (_hashBlockLength == 0)
        {
            return;
        }

        _hashBlock.AsSpan(_hashBlockLength).Clear();
        var xHigh = _hashHigh ^ BinaryPrimitives.ReadUInt64BigEndian(_hashBlock);
        var xLow = _hashLow ^ BinaryPrimitives.ReadUInt64BigEndian(_hashBlock.AsSpan(8));
        _hashBlockLength = 0;

        // Multiplication in GF(2^128) by H, bit by bit as NIST SP 800-38D sets it out.
        ulong zHigh = 0, zLow = 0, vHigh = _hHigh, vLow = _hLow;
        for (var i = 0; i < 128; i++)
        {
            var bit = i < 64 ? (xHigh >> (63 - i)) & 1 : (xLow >> (127 - i)) & 1;
            if (bit != 0)
            {
                zHigh ^= vHigh;
                zLow ^= vLow;
            }

            var carry = vLow & 1;
            vLow = (vLow >> 1) | (vHigh << 63);
            vHigh >>= 1;
            if (carry != 0)
            {
                vHigh ^= 0xE100000000000000UL;
            }
        }

        _hashHigh = zHigh;
        _hashLow = zLow;
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    /// <summary>The inner stream stays open: its owner disposes it.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            _aes.Dispose();
            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
