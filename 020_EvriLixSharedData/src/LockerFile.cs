/*
 * Init-only class describing one locker file; it is not a record, so equality is by reference.
 */
namespace EvriLix.Shared.Data;

public class LockerFile {
  public required Guid Id { get; init; }
  /// <summary>
  /// Optional members default to null when omitted from the initializer.
  /// </summary>
  public string? Checksum { get; init; }
  public required bool IsDeleted { get; init; }
  public byte[]? IV { get; init; }
  public byte[]? Key { get; init; }
  public required long ModTime { get; init; }
  public required string Path { get; init; }
  public required long Size { get; init; }
  public byte[]? Tag { get; init; }
  public required LockerItemType Type { get; init; }
  public ThumbnailMetadata? ThumbnailMetadata { get; init; }
  public Guid? Url { get; init; }
}
