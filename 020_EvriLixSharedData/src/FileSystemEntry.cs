/*
 * Immutable value record for one directory entry. Record equality compares all five fields.
 * ToString shows the reparse tag as eight hex digits and the id in FileId's hex form.
 */
namespace EvriLix.Shared.Data
{
    public readonly record struct FileSystemEntry
    {
        public required string Name { get; init; }
        public required FileAttributesEx Attributes { get; init; }
        public required long Length { get; init; }
        public required FileId FileId { get; init; }
        public required uint ReparsePointTag { get; init; }

        public override string ToString() => $"`{Name}`: Attributes: {Attributes}, Length: {Length}, Reparse Point Tag: 0x{ReparsePointTag:X8}, FileId: {FileId}";
    }
}
