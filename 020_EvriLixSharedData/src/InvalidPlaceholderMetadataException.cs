/*
 * Size-mismatch exception that can record the expected size, the actual size and the file ID. The
 * parameterless form leaves all three at zero.
 */
using System;

namespace EvriLix.Shared.Data;

public class InvalidPlaceholderMetadataException : Exception
{
    public int ExpectedSize { get; }
    public int ActualSize { get; }
    public long FileId { get; }

    public InvalidPlaceholderMetadataException()
        : base("Placeholder identity size mismatch")
    {
    }

    public InvalidPlaceholderMetadataException(
        int expectedSize,
        int actualSize,
        long fileId)
        : base($"Placeholder identity size mismatch: expected {expectedSize} bytes, got {actualSize} bytes. FileId: 0x{fileId:X16}")
    {
        ExpectedSize = expectedSize;
        ActualSize = actualSize;
        FileId = fileId;
    }
}
