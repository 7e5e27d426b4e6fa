/*
 * Implements IFileIndexUpdateHandler with a FilesChanged that does nothing, so any change
 * broadcast to it is dropped.
 */
using EvriLix.Data.FileIndex;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileIndex.Index.Services
{
    [AppScope(Scope.Process, true, AppUsing.Service)]
    public class FakeFileIndexUpdateHandler : IFileIndexUpdateHandler
    {
        public void FilesChanged(FileIndexChanges changes)
        {
        }
    }
}
