using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Services.Migration;

/// <summary>
/// Moves every entry directly under the root: placeholders go to the destination, anything else
/// goes to the user's Documents.
/// </summary>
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
		ILogger<RootItemMover> logger
	)
	{
		_cloudFilterApi = cloudFilterApi;
		_fileOperationWrapper = fileOperationWrapper;
		_migrationWarningService = migrationWarningService;
		_logger = logger;
	}

	public async Task Run(
		string rootPath,
		SafeHandleReference driveHandleReference,
		string destination,
		MigrationStats stats,
		Action<double> reportMoveProgress,
		CancellationToken cancellationToken
	)
	{
		// The drive handle lives for the whole loop; entries are opened relative to it.
		using var driveHandle = driveHandleReference.AcquireHandle();

		var files = _fileOperationWrapper.GetFileSystemEntriesInfo(driveHandle, rootPath);
		foreach (var entry in files)
		{
			SafeHandle? handle = null;
			bool ownsHandle = false;
			try
			{
				// Directories get their own handle, which the finally block disposes.
				bool ownsOpenedHandle = true;
				if (!entry.IsDirectory)
				{
					// Files are made local before opening; the returned flag decides whether this
					// loop disposes the file handle: when the file was not owned temporarily, the
					// opened handle is not disposed here.
					ownsOpenedHandle = await _fileOperationWrapper.EnsureFileIsLocallyAvailable(
						entry.FullPath,
						cancellationToken
					);
					// Cancellation is checked right after the await so no handle is opened for a
					// cancelled run.
					if (cancellationToken.IsCancellationRequested)
					{
						break;
					}
				}

				handle = _fileOperationWrapper.OpenHandle(
					driveHandle,
					entry.Path,
					Data.Enums.FileSystem.DesiredAccess.GENERIC_READ,
					FileShare.Read | FileShare.Write | FileShare.Delete
				);
				ownsHandle = ownsOpenedHandle;

				var cloudFilterInfo = _cloudFilterApi.TryGetBasicPlaceholderInfo(handle);
				if (cloudFilterInfo is null)
				{
					// File or folder that's not handled by our sync root, move it to Documents root
					await _fileOperationWrapper.MoveItemToUserDocuments(
						handle,
						cloudFilterInfo is not null,
						cancellationToken
					);
				}
				else
				{
					// Housekeeping - convert placeholders so we don't move cloud data around
					if (entry.IsDirectory)
					{
						var dirHandle = _cloudFilterApi.ConvertToPlaceholderAlwaysFull(handle);
					}
					else
					{
						var fileHandle = _cloudFilterApi.ConvertToPlaceholderAlwaysFull(handle);
					}

					await _fileOperationWrapper.MoveToPath(
						handle,
						Path.Combine(destination, entry.Name),
						cancellationToken
					);

					// Progress is reported before the counter is incremented, so it lags by one
					// item; with 4 of 10 moved it reports 0.4 while moving the fifth. A zero
					// TotalItems yields NaN or infinity, not an exception.
					reportMoveProgress((double)stats.MovedItems / stats.TotalItems);
				}

				// Counts items sent to Documents as well as moved placeholders, but only when no
				// IOException occurred.
				stats.MovedItems++;
			}
			catch (IOException ex)
			{
				_logger.LogError(ex, $"Failed while copying:\nFolder path: {entry.Path}");
			}
			finally
			{
				if (ownsHandle)
				{
					handle!.Dispose();
				}
			}

			if (cancellationToken.IsCancellationRequested)
			{
				break;
			}
		}
	}
}
