using System.IO;
using EvriLix.SystemBase.Utils.Interfaces;

namespace EvriLix.SystemBase.Utils
{
    [AppScope(Scope.Singleton, registerAsInterface: true, appUsing: AppUsing.Shared)]
    public class FileSystemHelper : IFileSystemHelper
    {
        public void CreateHiddenDirectory(string path)
        {
            var directory = Directory.CreateDirectory(path);
            directory.Attributes |= FileAttributes.Hidden;
        }
    }
}
