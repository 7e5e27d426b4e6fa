namespace EvriLix.Shared.Data.Exceptions.Jobs;

/// <summary>
/// ETag missing from CloudStorage provided response.
/// This is a server error that cannot be fixed by client retries.
/// </summary>
public class MissingETagException : Exception
{
    /// <summary>
    /// Kept so handlers can see which part failed without parsing the message.
    /// </summary>
    public int PartNumber { get; }

    public MissingETagException(int partNumber)
        : base($"ETag missing for chunk, part number - {partNumber}")
    {
        PartNumber = partNumber;
    }
}
