/*
 * Clears the entries directly under a root folder during a migration: each top-level directory and
 * file, except the destination itself, is moved, and progress is counted in shared stats.
 * Cloud-tagged entries go into the destination under their own name; other entries go to a
 * deconflicted path in the user's Documents folder. A failed move is reported through the warning
 * service unless a drive handle shows the entry has vanished.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EvriLix.Shared;

public class RootItemMover
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IMigrationWarningService _migrationWarningService;
    private readonly ILogger<RootItemMover> _logger;

    public RootItemMover(
        ICloudFilterApi cloudFilterApi,
        IFileOperationWrapper fileOperationWrapper,
        IMigrationWarningService migrationWarningService,
        ILogger<RootItemMover> logger)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _migrationWarningService = migrationWarningService;
        _logger = logger;
    }

    /// <summary>
    /// Moves every entry directly under the root but the destination: placeholders go to the
    /// destination, anything else to the user's Documents. An entry that fails to move is skipped;
    /// the user is warned unless it was deleted meanwhile.
    /// </summary>
    public async Task Run(LocalPath rootPath, SafeHandleReference? driveHandleReference, LocalPath destination,
        Contracts.UI.MigrationStats stats, Action<double> reportMoveProgress, CancellationToken cancellationToken)
    {
        // The list is built in full before any move, so moving entries does not disturb
        // enumeration. Directories come first, then files, and the destination is excluded by path
        // equality.
        var entries = _fileOperationWrapper.EnumerateDirectories(rootPath).Select(path => (Path: path, IsDirectory: true))
            .Concat(_fileOperationWrapper.EnumerateFiles(rootPath).Select(path => (Path: path, IsDirectory: false)))
            .Where(entry => !entry.Path.Equals(destination))
            .ToList();
        foreach (var (path, isDirectory) in entries)
        {
            // Checked between entries, so cancellation does not interrupt a move already started
            // and throws out of Run.
            cancellationToken.ThrowIfCancellationRequested();
            // Read before the move so a failed move can still be traced by id after a rename. It
            // sits outside the try, so a failure here ends Run.
            var fileId = _fileOperationWrapper.GetFileId(path);
            try
            {
                var placeholder = _cloudFilterApi.HasCloudTag(path.ToString());
                // Targets in the destination keep the plain name, while targets in Documents are
                // deconflicted; the Documents folder is resolved again for each entry.
                var target = placeholder
                    ? destination.Combine(path.Name)
                    : _fileOperationWrapper.GetDeconflictingPath(LocalPath.Parse(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).Combine(path.Name));
                if (isDirectory)
                {
                    _fileOperationWrapper.MoveDir(path, target);
                }
                else
                {
                    _fileOperationWrapper.Move(path, target);
                }

                stats.MovedItems++;
                // The ratio is MovedItems over the caller-set TotalItems: 3 moved of 12 reports
                // 0.25. Failed entries are not counted, so the final value can stay below 1, and a
                // TotalItems of 0 yields Infinity from double division.
                reportMoveProgress((double)stats.MovedItems / stats.TotalItems);
            }
            catch (IOException ex)
            {
                // Only IOException is handled here, and any other exception ends Run. Without a
                // drive handle, every failure leads to a warning.
                if (driveHandleReference is not null && !ItemSurvivedUnderAnotherName(driveHandleReference, fileId))
                {
                    _logger.LogInformation(ex, "Item under the root vanished while it was moved");
                    continue;
                }

                _logger.LogError(ex, "Failed to move an item under the root");
                await _migrationWarningService.ShowWarningFor(ex, path.ToString(), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// True when the entry can still be opened by file id under the drive, or when opening fails
    /// for a reason that EntryVanished does not class as the entry being gone. Only a confirmed
    /// vanish returns false.
    /// </summary>
    private bool ItemSurvivedUnderAnotherName(SafeHandleReference driveHandleReference, FileId fileId)
    {
        try
        {
            using SafeHandle? handle = _fileOperationWrapper.OpenHandle(driveHandleReference, fileId, DesiredAccess.None, FileShare.ReadWrite, false);

            return true;
        }
        catch (Exception ex)
        {
            return !PlaceholderConverter.EntryVanished(ex);
        }
    }
}
