/*
 * Declares reconciliation of existing icons in cached files with new file data, given as IndexFile
 * or RalveRiaFileInfo arrays and returned as the same type.
 */
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract.Internal
{
    interface ILockerIconUpdateReconciler
    {
        IndexFile[] ReconcileExistingIconsWithNewFileData(
            IndexFile[] cachedFiles,
            IndexFile[] newFiles);

        RalveRiaFileInfo[] ReconcileExistingIconsWithNewFileData(
            IndexFile[] cachedFiles,
            RalveRiaFileInfo[] newFiles);
    }
}
