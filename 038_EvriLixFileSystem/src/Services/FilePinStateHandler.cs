/*
 * Keeps cloud-filter pin states of placeholders in line with where files sit and whether they are
 * hidden. Paths from attribute changes and from file-create events are merged into one stream and
 * handed to the handler in batches. Each batch runs on a pool thread. Each path is checked for a
 * cloud tag and read for placeholder info. It is then either excluded, when it is a file in the
 * root, or switched between Excluded and Included by its hidden flag. Errors are handled per path,
 * so one bad file does not end the batch. Disposing the handler ends the subscription.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;
using System.Runtime.InteropServices;

namespace EvriLix.FileSystem.Services;

internal sealed class FilePinStateHandler : IFilePinStateHandler
{
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<FilePinStateHandler> _logger;
    private readonly IDisposable _subscription;

    public FilePinStateHandler(IFileAttributeChangeSource attributeChangeSource,
                               IFileSystemChangeSource fileSystemChangeSource,
                               IFileOperationWrapper fileOperationWrapper,
                               ICloudFilterApi cloudFilterApi,
                               ISyncRootPathProvider rootPathProvider,
                               IPathHashConverter pathHashConverter,
                               ILogger<FilePinStateHandler> logger,
                               IExceptionHandler<FilePinStateHandler> exceptionHandler)
    {
        _pathHashConverter = pathHashConverter;
        _logger = logger;
        // Create events are reduced to their paths so both sources emit plain strings. Other
        // change types, such as deletes or renames, never reach the handler.
        _subscription = attributeChangeSource
                        .AttributeChangesObservable.Merge(
                            fileSystemChangeSource
                            .ChangesObservable
                            .Where(x => x.ChangeType == FileChangeType.Create)
                            .Select(x => x.FilePath))
                        .AccumulateUniqueWhileProcessing(async pathsTobProcessed =>
                        {
                            _logger.LogDebug("Processing pin batch of {Count}", pathsTobProcessed.Length);
                            // The cloud filter and file calls block, so they run on the thread
                            // pool. Awaiting here makes the "done" log and the Unit result follow
                            // the last path of the batch.
                            await Task.Run(() =>
                            {
                                foreach (string path in pathsTobProcessed)
                                {
                                    try
                                    {
                                        // HasValidPath is a local function declared further down;
                                        // it reads the same loop variable `path`. A false result
                                        // skips only this path.
                                        if (!HasValidPath())
                                        {
                                            continue;
                                        }

                                        bool isHidden = fileOperationWrapper.IsHidden(path);

                                        BasicPlaceholderInfo<FileIdentity>? info = null;
                                        try
                                        {
                                            // Only ERROR_MORE_DATA gets its own log line. Any
                                            // other COMException is swallowed here, so info stays
                                            // null and the path is dropped by the check below.
                                            info = cloudFilterApi.GetBasicPlaceholderInfo(path);
                                        }
                                        catch (COMException e)
                                        {
                                            if (e.IsWin32Error(Windows.Win32.Foundation.WIN32_ERROR.ERROR_MORE_DATA))
                                            {
                                                _logger.LogDebug("Changing pin state for file with invalid size metadata, aborting");
                                                continue;
                                            }
                                        }

                                        if (info is null)
                                        {
                                            _logger.LogInformation("Pin state changed for file that doesn't have info, exiting early");
                                            continue;
                                        }

                                        // Computed before the root check so both branches share
                                        // it.
                                        bool isExcluded = info.PinState == FilePinState.Excluded;

                                        // -> If the file is in the root and isn't excluded yet, set the pin state to excluded
                                        if (fileOperationWrapper.FileExists(path) && rootPathProvider.IsInRoot(path))
                                        {
                                            // An already excluded file in the root is left alone.
                                            // Without this, every attribute event would revert the
                                            // placeholder and set its pin state again.
                                            if (isExcluded)
                                            {
                                                continue;
                                            }

                                            logger.LogDebug("File was moved to root, setting pin state for `{Path}` to excluded", path);
                                            // Reverting and then setting it to exclude is a workaround
                                            // There seems to be no other way, changing it either has no effect or gets ignored because it's already in the root directory
                                            cloudFilterApi.RevertPlaceholder(path);
                                            // DoNotRecurse limits the change to this file. The
                                            // hidden/excluded path below uses Recurse so a
                                            // directory's contents follow it.
                                            cloudFilterApi.SetPinState(path, FilePinState.Excluded, Shared.Data.Enums.CloudFilter.FilePinFlags.DoNotRecurse);
                                            continue;
                                        }

                                        // -> If the file is not excluded and isn't hidden, ignore
                                        if (!isExcluded && !isHidden)
                                        {
                                            continue;
                                        }

                                        // Only reached when the file is hidden or already
                                        // excluded. Hidden gives Excluded, even if it is excluded
                                        // already. Excluded but no longer hidden gives Included.
                                        // For example, clearing the hidden flag on an excluded
                                        // file sets it back to Included.
                                        FilePinState state = isHidden ? FilePinState.Excluded : FilePinState.Included;

                                        logger.LogDebug("Setting pin state for file {path} to {state}", path, state);
                                        cloudFilterApi.SetPinState(path, state, Shared.Data.Enums.CloudFilter.FilePinFlags.Recurse);

                                        bool HasValidPath()
                                        {
                                            try
                                            {
                                                // Temporary files and paths without a cloud tag are
                                                // skipped. Exceptions are caught here so a failed
                                                // check yields false instead of reaching the outer
                                                // catches.
                                                return !FileSystemHelper.IsTemporaryFile(path) && cloudFilterApi.HasCloudTag(path);
                                            }
                                            catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
                                            {
                                                logger.LogInformation("Failed to set pin state for file because it was not found.");
                                                return false;
                                            }
                                            catch (Exception ex)
                                            {
                                                // The path is logged only in hashed form.
                                                exceptionHandler.HandleAsWarning(ex, $"Failed to set pin state for file: `{_pathHashConverter.GetHashedPath(path)}`");
                                                return false;
                                            }
                                        }
                                    }
                                    catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
                                    {
                                        // Covers a file that vanished between the event and its
                                        // processing. It is logged at information level and the
                                        // loop moves on to the next path.
                                        _logger.LogInformation("Failed to set pin state for file because it was not found.");
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other failure is reported as a warning with the
                                        // hashed path. The remaining paths in the batch are still
                                        // processed.
                                        exceptionHandler.HandleAsWarning(ex, $"Failed to set pin state for file: `{_pathHashConverter.GetHashedPath(path)}`");
                                    }
                                }
                            });

                            _logger.LogDebug("Done processing pin batch of {Count}", pathsTobProcessed.Length);
                            // The batch result carries no data; it only marks the batch as
                            // finished.
                            return Unit.Default;
                        })
                        .SubscribeHandled(exceptionHandler);
    }

    public void Dispose()
    {
        // Stops the merged stream, so no further batches are processed.
        _subscription.Dispose();
    }
}
