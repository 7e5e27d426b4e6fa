/*
 * Describes one part upload: Size bytes of Buffer starting at Offset, sent to Url.
 */
namespace EvriLix.CloudStorage.Models.Requests;

internal class UploadPartRequest
{
    public required string Url { get; init; }
    public required byte[] Buffer { get; init; }
    public required int Offset { get; init; }
    public required int Size { get; init; }
}
