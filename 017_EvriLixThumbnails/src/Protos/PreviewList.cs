/*
 * Protobuf message that wraps an array of file previews as field one.
 */
using ProtoBuf;

namespace EvriLix.Thumbnails.Protos;

[ProtoContract]
internal class PreviewList
{
    [ProtoMember(1)]
    public required FilePreview[] FilePreviews { get; set; }
}
