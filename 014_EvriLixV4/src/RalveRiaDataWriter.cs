/*
 * Adapts a writable stream to the core DataWriter, reporting each write's outcome as a Result
 * rather than throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ralveria;

namespace EvriLix.V4;

internal class RalveRiaDataWriter : DataWriter
{
    private readonly Stream _stream;
    private readonly object _void = new();

    public RalveRiaDataWriter(Stream stream)
    {
        if (!stream.CanWrite)
        {
            throw new ArgumentException("The stream needs to be writable", nameof(stream));
        }

        _stream = stream;
    }

    /// <summary>
    /// Success carries the shared _void object because Result&lt;object&gt; needs a value. A stream
    /// exception becomes an InternalError that keeps only its message.
    /// </summary>
    public override async Task<Result<object>> Write(byte[] bytes)
    {
        try
        {
            await _stream.WriteAsync(bytes).ConfigureAwait(false);
            return Result<object>.FromValue(_void);
        }
        catch (Exception e)
        {
            return Result<object>.FromError(e.ToError());
        }
    }
}
