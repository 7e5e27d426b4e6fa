namespace EvriLix.Shared.Data;

/// <summary>
/// File system metadata written with a placeholder: its size and basic info.
/// </summary>
public class CfFsMetadata
{
    public required FileBasicInfo FileInfo { get; init; }
    public long FileSize { get; init; }
}
