/*
 * Pairs a file path and FileId with a ProcessInfo and a count, as required fields.
 */
namespace EvriLix.Shared.Data;

public record LockedFileByProcessInfo {
    public required int Count;
    public required string Path;
    public required FileId FileId;
    public required ProcessInfo ProcessInfo;
}
