namespace EvriLix.Shared.Data;

/// <summary>Contains the pertinent information about the file handle.</summary>
public readonly record struct FileHandleInfo
{
    /// <summary>Gets the name of the file.</summary>
    public required string Name { get; init; }

    /// <summary>Gets the attributes of the file.</summary>
    public required FileAttributesEx Attributes { get; init; }

    /// <summary>Gets the length of the file (if the item is not a directory).</summary>
    public required long Length { get; init; }

    /// <summary>Gets the numeric identifier of the file.</summary>
    public required FileId FileId { get; init; }

    /// <summary>Gets the reparse tag of the file.</summary>
    public required uint ReparsePointTag { get; init; }

    /// <summary>Gets number of hard links referring to the file.</summary>
    public required uint NumberOfLinks { get; init; }

    /// <summary>
    /// Values are expected in UTC; nothing here converts a local time.
    /// </summary>
    public required DateTime CreationTimeUtc { get; init; }

    public required DateTime LastWriteTimeUtc { get; init; }

    /// <summary>
    /// CreationTimeUtc, LastWriteTimeUtc and NumberOfLinks are dropped; the entry keeps only name,
    /// attributes, length, id and reparse tag.
    /// </summary>
    public FileSystemEntry ToFileSystemEntry()
    {
        return new FileSystemEntry
        {
            Name = Name,
            Attributes  = Attributes,
            Length  = Length,
            FileId  = FileId,
            ReparsePointTag = ReparsePointTag,
        };
    }
}
