/*
 * Records a file change with its path, old path, change type and the UTC time of construction. It
 * also provides a comparer that treats matching changes close in time as equal.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EvriLix.Shared.Data;

public class FileChangeModel
{
    public FileChangeModel(string filePath, string oldPath, FileChangeType changeType)
    {
        EventTime = TimeProvider.System.GetUtcNow();
        FilePath = filePath;
        ChangeType = changeType;
        OldFilePath = oldPath;
        FileName = Path.GetFileName(filePath);
    }

    public string OldFilePath { get; }
    public string FilePath { get; }
    public string FileName { get; }
    public FileChangeType ChangeType { get; }
    public DateTimeOffset EventTime { get; internal set; }

    public static EqualityComparer<FileChangeModel> DefaultComparer =>
        EqualityComparer<FileChangeModel>.Create((m1, m2) =>
            {
                if (m1?.ChangeType == m2?.ChangeType)
                {
                    if (m1?.FilePath == m2?.FilePath)
                    {
                        // The test is m1 minus m2 at most one second, so an m1 two seconds later
                        // differs, while any earlier m1 counts as equal.
                        return (m1?.EventTime - m2?.EventTime ?? TimeSpan.Zero).TotalSeconds <= 1;
                    }
                }

                return false;
            },
            m => HashCode.Combine(m.ChangeType, m.FilePath, m.EventTime.ToUnixTimeSeconds()));
}
