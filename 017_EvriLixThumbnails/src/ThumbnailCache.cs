/*
 * Protobuf-net contracts for a list of file previews, each pairing a file id with icon bytes and a
 * checksum string.
 */
using ProtoBuf;

namespace EvriLix.Thumbnails;

[ProtoContract]
internal class FilePreview
{
    [ProtoMember(1)]
    public required string FileId { get; set; }
    [ProtoMember(2)]
    public required byte[] Icon { get; set; }
    [ProtoMember(3)]
    public required string Checksum { get; set; }
}

[ProtoContract]
internal class PreviewList
{
    [ProtoMember(1)]
    public required FilePreview[] FilePreviews { get; set; }
}
