/*
 * Stack-only view of one directory entry that borrows the caller's storage: name and id bytes as
 * spans, other fields as refs. It must not outlive that storage.
 */
namespace EvriLix.Shared.Data;

public readonly ref struct FileSystemEntryRef
{
    public ReadOnlySpan<char> Name { get; }
    public readonly ref FileAttributesEx Attributes;
    public readonly ref long Length;
    /// <summary>
    /// Raw id bytes that FileId's explicit span conversion can turn into an id. That conversion
    /// handles 16 bytes or reads the first 8.
    /// </summary>
    public ReadOnlySpan<byte> FileId { get; }
    public readonly ref uint ReparsePointTag;

    public FileSystemEntryRef(ReadOnlySpan<char> name, ref FileAttributesEx attributes, ref long length, ReadOnlySpan<byte> fileId, ref uint reparsePointTag)
    {
        Name = name;
        Attributes = ref attributes;
        Length = ref length;
        FileId = fileId;
        ReparsePointTag = ref reparsePointTag;
    }
}
