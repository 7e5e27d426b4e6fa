/*
 * Picks free names for new files and folders by appending " (n)", lists a file's or folder's
 * entries through ZetaLongPaths, and measures sizes through a COM FileSystemObject.
 * FileStructureItem forwards its content and size methods here, so the behaviour on missing items
 * is decided in this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase;
using Scripting;
using ZetaLongPaths;

namespace EvriLix.FileSystem.Shared
{
    public static class FileSystemManagerHelper
    {
        /// <summary>
        /// For C:\x\report.txt when that file exists, it tries C:\x\report (1).txt, then
        /// C:\x\report (2).txt, until a name is free.
        /// </summary>
        public static string ResolveUniquePath(string path, ICollection<string> virtualFiles = null, bool ignoreLocal = false)
        {
            var folder = IO.GetDirectoryName(path);

            var fileName = IO.GetFileName(path);
            var extension = IO.GetExtension(fileName);
            var nameWithoutExtension = IO.GetFileNameWithoutExtension(fileName);

            var uniquePath = GeneratePath(nameWithoutExtension);
            var n = 0;

            // && binds tighter than ||, so this reads (disk check unless ignoreLocal) or
            // (case-insensitive match in virtualFiles).
            while (!ignoreLocal && IO.FileExists(uniquePath) || virtualFiles != null && virtualFiles.Any(vf => vf.EqualsIgnoringCase(uniquePath)))
            {
                n++;
                // The counter is always applied to the original name, giving "report (2)" rather
                // than "report (1) (2)".
                var newCompleteFileName = $"{nameWithoutExtension} ({n})";
                uniquePath = GeneratePath(newCompleteFileName);
            }

            return uniquePath;

            string GeneratePath(string name)
                => IO.PathCombine(folder, name + extension);
        }

        public static string ResolveFolderUniquePath(string path, ICollection<string> virtualFiles = null, bool ignoreLocal = false)
        {
            // When the path has a locker extension, the counter goes before that extension and the
            // extension is put back.
            var hasExt = LockerContainerPath.HasExtension(path);
            var unextended = LockerContainerPath.Unextended(path);

            var n = 0;

            // Same test as for files, but against directories on disk.
            while (!ignoreLocal && IO.DirectoryExists(path) || virtualFiles != null && virtualFiles.Any(vf => vf.EqualsIgnoringCase(path)))
            {
                n++;
                path = hasExt
                    ? LockerContainerPath.Extended($"{unextended} ({n})")
                    : $"{unextended} ({n})";
            }

            return path;
        }

        public static async Task<IZlpFileSystemInfo[]> GetContentAsync(FileStructureItem source, SearchOption option)
        {
            var sourceContent = new List<IZlpFileSystemInfo>();

            // A non-container yields a one-element array holding just the file itself.
            if (!source.IsContainer)
            {
                sourceContent.Add(new ZlpFileInfo(source.Path));
                return sourceContent.ToArray();
            }

            var di = new ZlpDirectoryInfo(source.Path);

            // Files come first and then directories, and the two listings run one after the other.
            sourceContent.AddRange(await Task.Run(() => di.GetFiles(option)));
            sourceContent.AddRange(await Task.Run(() => di.GetDirectories(option)));

            return sourceContent.ToArray();
        }

        /// <summary>
        /// Blocking counterpart of GetContentAsync with the same ordering.
        /// </summary>
        public static IZlpFileSystemInfo[] GetContent(FileStructureItem source, SearchOption option)
        {
            var sourceContent = new List<IZlpFileSystemInfo>();

            if (!source.IsContainer)
            {
                sourceContent.Add(new ZlpFileInfo(source.Path));
                return sourceContent.ToArray();
            }

            var di = new ZlpDirectoryInfo(source.Path);

            sourceContent.AddRange(di.GetFiles(option));
            sourceContent.AddRange(di.GetDirectories(option));

            return sourceContent.ToArray();
        }

        public static long GetFileSize(FileStructureItem source)
        {
            // A missing item gives 0 without creating the COM object.
            if (!source.Exists())
                return 0;
            return (long) GetFileSize(source.Path, source.IsContainer);
        }

        /// <summary>
        /// Any failure, including a path the COM object cannot open, yields 0, so 0 does not tell
        /// an empty item from an error.
        /// </summary>
        public static ulong GetFileSize(string path, bool isContainer)
        {
            try
            {
                // The long-path prefix is added before the path is handed to the COM object.
                path = IO.AddLongPathPrefix(path);

                var comType = Marshal.GetTypeFromCLSID(new Guid("0D43FE01-F093-11CF-8940-00A0C9054228"));
                var fso = (FileSystemObject) Activator.CreateInstance(comType);
                ulong output;

                if (!isContainer)
                    output = (ulong) fso.GetFile(path).Size;
                else
                    output = (ulong) fso.GetFolder(path).Size;

                return output;
            }
            catch
            {
                return 0;
            }
        }
    }
}
