/*
 * Moves two fixed top-level folder names under the sync root aside when they are cloud
 * placeholders. For each name, it joins the name to the root path, skips it if no such directory
 * exists, and briefly opens a handle only to ask the cloud filter for placeholder info. The handle
 * is closed before a placeholder folder is moved to the path returned by GetDeconflictingPath.
 * Ordinary folders with those names are left in place.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Services.Migration;

public class ReservedNameDeconflicter
{
	private readonly ISyncRootPathProvider _pathProvider;
	private readonly ICloudFilterApi _cloudFilterApi;
	private readonly IFileOperationWrapper _fileOperationWrapper;
	private readonly ILogger<ReservedNameDeconflicter> _logger;

	public ReservedNameDeconflicter(
		ISyncRootPathProvider pathProvider,
		ICloudFilterApi cloudFilterApi,
		IFileOperationWrapper fileOperationWrapper,
		ILogger<ReservedNameDeconflicter> logger
	)
	{
		_pathProvider = pathProvider;
		_cloudFilterApi = cloudFilterApi;
		_fileOperationWrapper = fileOperationWrapper;
		_logger = logger;
	}

	public void Run()
	{
		string rootPath = _pathProvider.GetRootPath();
		string[] reservedNamesV3Platform = ["My Files", "Shared with me (Coming soon)"];
		foreach (string reservedNameV3 in reservedNamesV3Platform)
		{
			string path = Path.Combine(rootPath, reservedNameV3);
			if (!_fileOperationWrapper.DirectoryExists(path))
			{
				continue;
			}

			bool isPlaceholder;
			using (SafeHandle reservedDirectoryHandle = _fileOperationWrapper.OpenHandle(
				path,
				DesiredAccess.NONE,
				FileShare.Read | FileShare.Write | FileShare.Delete
			))
			{
				// A handle with DesiredAccess.NONE and full sharing is enough for this query; null
				// info means an ordinary folder.
				isPlaceholder = _cloudFilterApi.TryGetBasicPlaceholderInfo(reservedDirectoryHandle) is not null;
			}

			if (!isPlaceholder)
			{
				continue;
			}

			string deconflictedPath = _fileOperationWrapper.GetDeconflictingPath(path);

			_logger.LogInformation("Renaming V3 locker to avoid conflict with special directory");
			_fileOperationWrapper.MoveDir(path, deconflictedPath);
		}
	}
}
