using System.Text;

namespace EvriLix.Shared.Core;

/// <summary>
/// Reads a text file's lines from the last to the first, a block at a time, so the tail of a large
/// log costs only the bytes it covers. The file stays open for others' writes. Lines split on LF
/// (a CR before it is dropped), which holds for UTF-8 and other ASCII-based encodings.
/// </summary>
public sealed class ReverseTextReader : IDisposable
{
    private const int BLOCK_SIZE = 4096;

    private readonly FileStream _stream;
    private readonly Encoding _encoding;
    private readonly byte[] _block = new byte[BLOCK_SIZE];
    private long _blockStart;
    private int _index;
    private bool _atStart;

    public ReverseTextReader(string path, Encoding encoding)
    {
        _encoding = encoding;
        _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        _blockStart = _stream.Length;
        _index = -1;
        _atStart = _stream.Length == 0;

        // A final line break ends the last line; it does not open an empty one.
        if (!_atStart && ReadPreviousByte(out var last) && last != '\n')
            _index++;
    }

    /// <summary>
    /// The previous line, or null once the first line was read.
    /// </summary>
    public string? ReadLine()
    {
        if (_atStart)
            return null;

        var reversed = new List<byte>();
        while (true)
        {
            if (!ReadPreviousByte(out var b))
            {
                _atStart = true;
                break;
            }
            if (b == '\n')
                break;
            reversed.Add(b);
        }

        reversed.Reverse();
        if (reversed.Count > 0 && reversed[^1] == '\r')
            reversed.RemoveAt(reversed.Count - 1);

        var line = _encoding.GetString(reversed.ToArray());
        return _atStart ? line.TrimStart('\uFEFF') : line;
    }

    private bool ReadPreviousByte(out byte value)
    {
        if (_index < 0)
        {
            if (_blockStart == 0)
            {
                value = 0;
                return false;
            }

            var count = (int)Math.Min(BLOCK_SIZE, _blockStart);
            _blockStart -= count;
            _stream.Position = _blockStart;
            _stream.ReadExactly(_block, 0, count);
            _index = count - 1;
        }

        value = _block[_index--];
        return true;
    }

    public void Dispose()
    {
        _stream.Dispose();
    }
}
