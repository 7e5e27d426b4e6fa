using System;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data.Enums.FileSystem;

namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Reference to file system entry in the binary buffer.
/// </summary>
/// <remarks>
/// This is a ref struct specifically to be able to reference a byte array as a stack-only entity.
/// Do not attempt to jump through hoops to throw this structure around even in unsafe context.
/// </remarks>
[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Field name mapping")]
public readonly ref struct FileSystemEntryRef
{
    /// <summary>
    /// Exposed only through Name, so callers get a read-only view of the converted name; the span
    /// cannot outlive the stack frame that built this struct.
    /// </summary>
    private readonly ReadOnlySpan<char> _nameConvertBuffer;

    /// <summary>
    /// Entry name
    /// </summary>
    public ReadOnlySpan<char> Name => _nameConvertBuffer;

    /// <summary>
    /// Raw file ID bytes of file-system-dependent length; reinterpret them as the matching FileId
    /// type before comparing.
    /// </summary>
    private readonly ReadOnlySpan<byte> _reserved;

    /// <summary>
    /// Attributes reference
    /// </summary>
    public readonly ref FileAttributesEx Attributes;

    /// <summary>
    /// Length of file reference
    /// </summary>
    public readonly ref long Length;

    /// <summary>
    /// File ID buffer
    /// </summary>
    /// <remarks>
    /// Actual type depends on the file system and requires a reinterpret to the appropriate <see cref="FileId"/> subclass.
    /// </remarks>
    public ReadOnlySpan<byte> FileId => _reserved;

    /// <summary>
    /// Reparse Point tag reference
    /// </summary>
    public readonly ref uint ReparsePointTag;
}
