using System;
using System.IO;
using System.Text;

namespace EvriLix.Shared.Core.Services;

/// <summary>
/// Reads a text file's lines from the last to the first, reading from the end in blocks, so that the tail of a
/// large log costs only the tail. The file stays open for writers. Line breaks are found as '\n' bytes, which holds
/// for UTF-8 and the other ASCII-compatible encodings.
/// </summary>
public sealed class ReverseTextReader : IDisposable
{
    private const int BlockSize = 4096;

    private readonly FileStream _stream;
    private readonly Encoding _encoding;
    private long _unread;
    private byte[]? _pending;

    public ReverseTextReader(string path, Encoding encoding)
    {
        _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        _encoding = encoding;
        _unread = _stream.Length;
        _pending = _unread == 0 ? null : [];

        // A line break that ends the file closes the last line; it starts no empty one.
        if (_unread > 0)
        {
            _stream.Position = _unread - 1;
            if (_stream.ReadByte() == '\n')
                _unread--;
        }
    }

    /// <summary>
    /// The line before the one returned last, or null once the first line has been returned.
    /// </summary>
    public string? ReadLine()
    {
        while (_pending != null)
        {
            var lineBreak = Array.LastIndexOf(_pending, (byte)'\n');
            if (lineBreak >= 0)
            {
                var line = Decode(_pending, lineBreak + 1, _pending.Length - lineBreak - 1);
                _pending = _pending[..lineBreak];
                return line;
            }

            if (_unread == 0)
            {
                var first = Decode(_pending, 0, _pending.Length).TrimStart('\uFEFF');
                _pending = null;
                return first;
            }

            var count = (int)Math.Min(BlockSize, _unread);
            _unread -= count;
            var block = new byte[count + _pending.Length];
            _stream.Position = _unread;
            _stream.ReadExactly(block, 0, count);
            _pending.CopyTo(block, count);
            _pending = block;
        }

        return null;
    }

    private string Decode(byte[] bytes, int start, int count)
    {
        return _encoding.GetString(bytes, start, count).TrimEnd('\r');
    }

    public void Dispose()
    {
        _stream.Dispose();
    }
}
