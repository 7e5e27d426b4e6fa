using System.IO;
using System.IO.Compression;
using EvriLix.Core.Helpers;
using EvriLix.Shared.Core.Helpers;
using EvriLix.SharedLib;
using EvriLix.SystemBase;

namespace EvriLix.CloudIntegration.Helpers {
    public class ZipHelper {
        /// <summary>
        /// For a folder, entry names are relative to path, so the archive mirrors the folder tree;
        /// a single file is stored under its own name. Create mode
        /// throws if archiveFile already exists.
        /// </summary>
        public static string CompressPath(string path, string archiveFile) {
            var isFile = IO.FileExists(path);
            var filesToArchive = isFile ? new[] { IO.FileInfo(path) } : IO.GetFiles(path, "*", SearchOption.AllDirectories);
            using (var locker = ZipFile.Open(archiveFile, ZipArchiveMode.Create)) {
                foreach (var f in filesToArchive) {
                    // Each file is streamed into its entry and the entry closed before the next
                    // one is created, because Create mode allows only one open entry.
                    using (var entry = locker.CreateEntry(isFile ? f.Name : PathHelper.GetFilePathInRootDirectory(path, f.FullName)).Open()) {
                        using (var stream = IO.Open(f.FullName, FileMode.Open, FileAccess.Read)) {
                            stream.CopyTo(entry);
                        }
                    }
                }
            }
            return archiveFile;
        }
    }
}
