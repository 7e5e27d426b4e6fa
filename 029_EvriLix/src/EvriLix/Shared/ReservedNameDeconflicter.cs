/*
 * Frees two reserved folder names directly under the sync root by renaming a directory that
 * already uses one of them. This happens only when that directory is a cloud-filter placeholder.
 * Ordinary directories with those names, and missing ones, are left alone.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace EvriLix.Shared;

public class ReservedNameDeconflicter
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ILogger<ReservedNameDeconflicter> _logger;

    public ReservedNameDeconflicter(ISyncRootPathProvider pathProvider, ICloudFilterApi cloudFilterApi, IFileOperationWrapper fileOperationWrapper, ILogger<ReservedNameDeconflicter> logger)
    {
        _pathProvider = pathProvider;
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _logger = logger;
    }

    public void Run()
    {
        LocalPath syncRoot = _pathProvider.GetRootPath();

        // Each name is checked on its own, so one, both or neither may be renamed.
        foreach (string reservedName in new[] { "My Files", "Shared with me (Coming soon)" })
        {
            LocalPath reservedPath = syncRoot.Combine(reservedName);
            if (!_fileOperationWrapper.DirectoryExists(reservedPath))
            {
                continue;
            }

            bool isCloudFilterPlaceholder;
            // The handle requests no access rights with full sharing and is only used to read
            // placeholder info. The using block closes it before the move, so it is not held open
            // during the rename.
            using (SafeHandle handle = _fileOperationWrapper.OpenHandle(reservedPath, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, false))
            {
                isCloudFilterPlaceholder = _cloudFilterApi.TryGetBasicPlaceholderInfo(handle) is not null;
            }

            if (!isCloudFilterPlaceholder)
            {
                continue;
            }

            // Failures from opening, checking or moving are not caught here and end Run for any
            // remaining name.
            LocalPath newPath = _fileOperationWrapper.GetDeconflictingPath(reservedPath);
            _logger.LogInformation("Renaming V3 locker to avoid conflict with special directory");
            _fileOperationWrapper.MoveDir(reservedPath, newPath);
        }
    }
}
