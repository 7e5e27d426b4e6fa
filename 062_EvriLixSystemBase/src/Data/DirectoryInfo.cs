using System;
using ZetaLongPaths;

namespace EvriLix.SystemBase.Data
{
    /// <summary>
    /// A folder as listed: its path and last write time.
    /// </summary>
    public class DirectoryInfo
    {
        private readonly ZlpDirectoryInfo _info;

        public DirectoryInfo(ZlpDirectoryInfo info)
        {
            _info = info;
        }

        public string OriginalPath => _info.OriginalPath;

        public DateTime LastWriteTime => System.IO.Directory.GetLastWriteTime(_info.OriginalPath);
    }
}
