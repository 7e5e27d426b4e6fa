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
    /// Returns true when the file ID still opens an item, meaning it was renamed or moved rather
    /// than deleted.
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
            // Only an error that PlaceholderConverter classes as a vanished entry counts as gone;
            // any other failure is treated as the item still existing.
            return !PlaceholderConverter.EntryVanished(ex);
        }
    }
}
