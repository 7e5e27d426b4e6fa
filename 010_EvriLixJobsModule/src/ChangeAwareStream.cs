using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

/// <summary>
/// Reads a file through a handle that its caller keeps owning, and once the end is reached asks
/// the change journal whether the file changed since <c>usn</c>, the state the job was planned
/// for: then what was read is not that state and the read fails with a
/// <see cref="UsnMismatchPlatformException"/>. Attribute and placeholder changes do not count.
/// </summary>
internal sealed class ChangeAwareStream : Stream
{
    private const FileJournalChangeType NonContentChanges = FileJournalChangeType.AttributeChange | FileJournalChangeType.PlaceholderChange;

    private readonly SafeFileHandle _handle;
    private readonly IJournalEntriesTracer _journalTracer;
    private readonly FileId _fileId;
    private readonly Usn _usn;
    private long _position;

    public ChangeAwareStream(SafeFileHandle handle, IJournalEntriesTracer journalTracer, FileId fileId, Usn usn)
    {
        _handle = handle;
        _journalTracer = journalTracer;
        _fileId = fileId;
        _usn = usn;
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => false;
    public override long Length => RandomAccess.GetLength(_handle);

    public override long Position
    {
        get => _position;
        set => _position = value;
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer)
    {
        var read = RandomAccess.Read(_handle, buffer, _position);
        _position += read;
        if (read == 0 || _position >= Length)
        {
            ThrowIfChanged();
        }

        return read;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        _position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => _position + offset,
            _ => Length + offset,
        };
        return _position;
    }

    public override void Flush()
    {
    }

    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    private void ThrowIfChanged()
    {
        var journalChanges = _journalTracer.TraceChanges(_fileId, _usn);
        // Without the whole journal since the USN, nothing proves the content stayed the same.
        if (!journalChanges.JournalStillExists || !journalChanges.HasAllEntries
            || journalChanges.Changes.Any(c => (c.Changes & ~NonContentChanges) != 0))
        {
            throw new UsnMismatchPlatformException($"File {_fileId} changed while it was read");
        }
    }
}
