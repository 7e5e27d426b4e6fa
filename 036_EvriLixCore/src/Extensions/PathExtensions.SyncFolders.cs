using System.IO;
using System.Linq;

namespace EvriLix.Core.Extensions
{
    public static partial class PathExtensions
    {
        /// <summary>
        /// True for a path that lies in a sync folder: a folder on the way whose name is a sync name
        /// (see <see cref="IsSyncFile"/>).
        /// </summary>
        public static bool IsSyncFolder(this string path)
        {
            return path
                .Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries)
                .Any(segment => segment.IsSyncFile());
        }
    }
}
