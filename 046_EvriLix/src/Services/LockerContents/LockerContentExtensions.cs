/*
 * Builds dictionary keys for explorer items, index files and status changes. The key is the cloud
 * id as a string when it is non-empty, otherwise a path.
 */
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Core.Extensions;
using EvriLix.Data.FileIndex;
using EvriLix.SystemBase;

namespace EvriLix.Services.LockerContents {
    internal static class LockerContentExtensions {
        public static string GetDictionaryKey(this FileExplorerItem item) {
            // Falls back to the wrapped item's path. This key is null when Item is null.
            return !item.CloudId.IsEmpty() ? item.CloudId.ToString() : item.Item?.Path;
        }

        public static string GetDictionaryKey(this IndexFile item, string mountedPath) {
            // Without a cloud id, the key is the mounted path combined with the relative path. The
            // status-change overload below builds it the same way, so both give the same key for
            // the same relative path.
            return !item.CloudId.IsEmpty() ? item.CloudId.ToString() : IO.PathCombine(mountedPath, item.RelativePath);
        }

        public static string GetDictionaryKey(this FileStatusChange item, string mountedPath) {
            return !item.CloudId.IsEmpty() ? item.CloudId.ToString() : IO.PathCombine(mountedPath, item.RelativePath);
        }
    }
}
