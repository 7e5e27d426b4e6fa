/*
 * Checks a path on disk and strips unnamed or sync-ignored entries from a cloud file list in
 * place.
 */
using EvriLix.Data.Contracts;
using EvriLix.SystemBase;
using System.Collections.Generic;

namespace EvriLix.Core.Extensions
{
    public static class ICloudFileExtensions
    {
        public static bool Exists(this ICloudFile file, string path)
        {
            // The file instance is not consulted; only the given path is checked, as a folder or
            // as a file.
            return IO.DirectoryExists(path) || IO.FileExists(path);
        }

        public static void FilterSystemFiles(this IList<ICloudFile> files)
        {
            files.RemoveAll(f => string.IsNullOrEmpty(f.Name) || f.Name.IsSyncFile());
        }
    }
}
