using System;
using ZetaLongPaths;

namespace EvriLix.SystemBase.Data
{
    /// <summary>
    /// A file as listed: its path and dates, and its size, read only when asked for.
    /// </summary>
    public class FileInfo
    {
        private readonly ZlpFileInfo _info;
        private readonly Lazy<long> _size;

        public FileInfo(ZlpFileInfo info, Func<long> size)
        {
            _info = info;
            _size = new Lazy<long>(size);
        }

        public string OriginalPath => _info.OriginalPath;

        public DateTime LastWriteTime => _info.LastWriteTime;

        public long Size => _size.Value;
    }
}
