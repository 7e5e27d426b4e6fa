/*
 * Holds analytics data about a file tree. AnalyticsFileSystem keeps separate lists of files and
 * folders, and AnalyticsFileStructureItem holds a path, a size and a file flag, working out the
 * name and extension from the path only when they are first read. AnalyticsFolder is an item with
 * IsFile fixed to false.
 */
using System.Collections.Generic;

namespace EvriLix.Core.Analytics
{
    public class AnalyticsFileSystem
    {
        public List<AnalyticsFile> Files { get; set; }
        public List<AnalyticsFolder> Folders { get; set; }

        public AnalyticsFileSystem()
        {
            Files = new List<AnalyticsFile>();
            Folders = new List<AnalyticsFolder>();
        }

        public bool HasFiles()
        {
            // Files has a public setter and can be set to null, so null counts as having no files,
            // the same as an empty list.
            return Files != null && Files.Count > 0;
        }

        public bool HasFolders()
        {
            return Folders != null && Folders.Count > 0;
        }
    }

    public class AnalyticsFileStructureItem
    {
        public string Path { get; set; }
        public ulong Size { get; set; }
        public bool IsFile { get; set; }

        public string Name => _name.Value;
        public string Extension => _extension.Value;

        private readonly System.Lazy<string> _name;
        private readonly System.Lazy<string> _extension;

        public AnalyticsFileStructureItem(string path, ulong size, bool isFile)
        {
            Path = path;
            Size = size;
            IsFile = isFile;

            // Lazy reads Path on first access and keeps that result, so changing Path after Name
            // or Extension has been read leaves both values unchanged.
            _name = new System.Lazy<string>(() => SystemBase.IO.GetFileName(Path));
            _extension = new System.Lazy<string>(() => SystemBase.IO.GetExtension(Path));
        }
    }

    public class AnalyticsFolder : AnalyticsFileStructureItem
    {
        public AnalyticsFolder(string path, ulong size) : base(path, size, false)
        {
        }
    }
}
