using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;

namespace EvriLix.SyncEngine.Core.Services;

internal sealed partial class PinScannerService
{
    /// <summary>
    /// Walks the tree under <paramref name="directoryId"/> and collects, up to <paramref name="limit"/>,
    /// the files whose data presence does not match their pin state: pinned placeholders need
    /// hydration, unpinned hydrated files need dehydration. Excluded items (both pin bits) are skipped.
    /// </summary>
    private void ScanDirectory(SafeHandleReference driveHandle, FileId directoryId, List<PinMismatch> mismatches, int limit)
    {
        LocalPath directory;
        using (var directoryHandle = _fileOps.OpenHandle(driveHandle, directoryId))
        {
            directory = _fileOps.GetFilePathByHandle(directoryHandle);
        }

        ScanDirectory(directory, mismatches, limit);
    }

    private void ScanDirectory(LocalPath directory, List<PinMismatch> mismatches, int limit)
    {
        foreach (var file in _fileOps.EnumerateFiles(directory))
        {
            if (mismatches.Count >= limit) return;
            var kind = GetMismatch(_fileOps.GetAttributes(file));
            if (kind != null) mismatches.Add(new PinMismatch(_fileOps.GetFileId(file), kind.Value));
        }

        foreach (var subDirectory in _fileOps.EnumerateDirectories(directory))
        {
            if (mismatches.Count >= limit) return;
            if ((_fileOps.GetAttributes(subDirectory) & FileAttributesEx.PinStateExcluded) == FileAttributesEx.PinStateExcluded) continue;
            ScanDirectory(subDirectory, mismatches, limit);
        }
    }

    internal static PinMismatchKind? GetMismatch(FileAttributesEx attributes)
    {
        if ((attributes & FileAttributesEx.PinStateExcluded) == FileAttributesEx.PinStateExcluded) return null;
        var isPlaceholder = (attributes & (FileAttributesEx.Offline | FileAttributesEx.RecallOnDataAccess)) != 0;
        if (attributes.HasFlag(FileAttributesEx.Pinned) && isPlaceholder) return PinMismatchKind.NeedsHydration;
        if (attributes.HasFlag(FileAttributesEx.Unpinned) && !isPlaceholder) return PinMismatchKind.NeedsDehydration;
        return null;
    }
}
