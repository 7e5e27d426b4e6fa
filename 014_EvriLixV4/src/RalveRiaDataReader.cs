using System;
using System.Buffers;
using System.Threading.Tasks;
using ralveria;

namespace EvriLix.V4;

/// <summary>
/// Adapts a .NET stream into the core's DataReader. A single rented buffer is reused across reads
/// and is replaced only when a larger size is requested.
/// </summary>
public sealed class RalveRiaDataReader(System.IO.Stream stream) : DataReader, IDisposable
{
    // because we use pooling approach of rented buffer, if for some reason
    // databync concurrently asks for a huge amount of memory in a small time
    // application could be bloated, to prevent it create a static pool and set
    // a max buffer size - if the amount is higher we can split on multiple times
    // but 20MB per buffer seems like a reasonable size
    private const int MAX_BUFFER_SIZE = 20 * 1024 * 1024;

    // bucket size based on the cpu count
    private static readonly int _maxBucketSize = (int)(System.Environment.ProcessorCount * 1.5);

    /// <summary>
    /// This pool is shared by every reader. Any array larger than MAX_BUFFER_SIZE is allocated
    /// fresh and is not kept in the pool.
    /// </summary>
    private static readonly ArrayPool<byte> _dataReaderPool = ArrayPool<byte>
        .Create(MAX_BUFFER_SIZE, _maxBucketSize);

    private readonly System.IO.Stream _stream = stream;

    // keeping it to be able to return the buffer to the pooled buffers
    private byte[]? _buffer;

    /// <summary>
    /// Assigning a new buffer first returns the previous one to the pool, so each reader holds at
    /// most one rented array.
    /// </summary>
    private byte[]? Buffer
    {
        set
        {
            if (_buffer != null)
            {
                _dataReaderPool.Return(_buffer);
            }

            _buffer = value;
        }
        get => _buffer;
    }

    private byte[] GetBuffer(int size)
    {
        if (Buffer == null || Buffer.Length < size)
        {
            // Rent may hand back an array longer than size, which is why Read trims it.
            Buffer = _dataReaderPool.Rent(size);
        }

        return Buffer;
    }

    public override async Task<Result<byte[]>> Read(int size)
    {
        try
        {
            var buffer = GetBuffer(size);

            if (size <= buffer.Length)
            {
                // The range slice copies into a new array of exactly size bytes; for example,
                // renting for 1000 bytes may yield 1024, and 1000 are copied. The result is read
                // into that copy, not into the pooled buffer.
                buffer = buffer[0..size];
            }

            // Often when we receive big packages this is read in smaller chunks so we wait for all reads
            await _stream.ReadExactlyAsync(buffer).ConfigureAwait(false);

            // Failures, including end of stream before size bytes arrive, come back as a Result
            // error and are not thrown.
            return Result<byte[]>.FromValue(buffer);
        }
        catch (Exception e)
        {
            return Result<byte[]>.FromError(e.ToError());
        }
    }

    /// <summary>
    /// Requires a stream that supports Length.
    /// </summary>
    public override long Size()
    {
        return _stream.Length;
    }

    public void Dispose()
    {
        if (Buffer != null)
        {
            _dataReaderPool.Return(Buffer);
        }
    }
}
