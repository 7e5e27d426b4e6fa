namespace EvriLix.Shared.Data;

/// <summary>
/// What one placeholder update writes: the new identity, the update flags and, when set, new file
/// metadata. PerformDehydration drops the file's local data after the update.
/// </summary>
public class PlaceholderUpdateData<T>
{
    public required T FileIdentity { get; init; }
    public CfUpdateFlags UpdateFlags { get; init; }
    public CfFsMetadata? FileMetadata { get; init; }
    public bool PerformDehydration { get; set; }
}

/// <summary>
/// Default form, using FileIdentity as the identity type.
/// </summary>
public class PlaceholderUpdateData : PlaceholderUpdateData<FileIdentity>;
