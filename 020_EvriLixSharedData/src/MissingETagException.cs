/*
 * Exception for a chunk with no ETag, exposing its part number both in the message and as a
 * property.
 */
using System;

namespace EvriLix.Shared.Data;

public class MissingETagException : Exception
{
    public int PartNumber { get; }
    
    public MissingETagException(int partNumber) : base($"ETag missing for chunk, part number - {partNumber}")
    {
        PartNumber = partNumber;
    }
}
