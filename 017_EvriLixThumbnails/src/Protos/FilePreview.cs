/*
 * Protobuf message that pairs a file identifier with icon bytes and a checksum.
 */
using ProtoBuf;

namespace EvriLix.Thumbnails.Protos;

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
