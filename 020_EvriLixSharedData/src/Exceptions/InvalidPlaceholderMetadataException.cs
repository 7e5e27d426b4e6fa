/*
 * Exception for a placeholder identity whose byte size differs from the expected size; it can
 * record both sizes and the file id.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class InvalidPlaceholderMetadataException : Exception
{
    public int ExpectedSize { get; }
    public int ActualSize { get; }
    public long FileId { get; }

    public InvalidPlaceholderMetadataException()
        : base("Placeholder identity size mismatch") { }

    public InvalidPlaceholderMetadataException(int expectedSize, int actualSize, long fileId)
        : base($"Placeholder identity size mismatch: expected {expectedSize} bytes, got {actualSize} bytes. FileId: 0x{fileId:X16}")
    {
        ExpectedSize = expectedSize;
        ActualSize = actualSize;
        FileId = fileId;
    }
}
