namespace EvriLix.Shared.Data;

/// <summary>
/// A file's times (as file times) and attributes. Attributes of 0 leave the file's attributes as
/// they are.
/// </summary>
public record FileBasicInfo
{
    public long CreationTime { get; init; }
    public long LastAccessTime { get; init; }
    public long LastWriteTime { get; init; }
    public long ChangeTime { get; init; }
    public uint FileAttributes { get; init; }

    /// <summary>
    /// Every time set to now.
    /// </summary>
    public static FileBasicInfo Current
    {
        get
        {
            long now = DateTime.UtcNow.ToFileTimeUtc();
            return new FileBasicInfo
            {
                CreationTime = now,
                LastAccessTime = now,
                LastWriteTime = now,
                ChangeTime = now,
            };
        }
    }

    /// <summary>
    /// Every time set to now, but the last write time, which is the given one.
    /// </summary>
    public static FileBasicInfo WithLastWriteTime(DateTimeOffset lastWriteTime)
    {
        return Current with { LastWriteTime = lastWriteTime.ToFileTime() };
    }
}
