using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using Windows.Win32.Foundation;

namespace EvriLix.FileSystem {
  internal sealed class FilePinStateHandler : IFilePinStateHandler, IDisposable {
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<FilePinStateHandler> _logger;
    private readonly IDisposable _subscription;

    public FilePinStateHandler(
      IFileAttributeChangeSource attributeChangeSource,
      IFileSystemChangeSource fileSystemChangeSource,
      IFileOperationWrapper fileOperationWrapper,
      ICloudFilterApi cloudFilterApi,
      ISyncRootPathProvider rootPathProvider,
      IPathHashConverter pathHashConverter,
      ILogger<FilePinStateHandler> logger,
      IExceptionHandler<FilePinStateHandler> exceptionHandler
    ) {
      _pathHashConverter = pathHashConverter;
      _logger = logger;

      // Temporary files and paths without a cloud tag are skipped; a path that has vanished counts
      // as not to be processed.
      bool ShouldProcessPath(string path) {
        try {
          // We Skip the event in which the FileSystemWatcher Notifies a Changed event on the existing .tmp file
          if (FileSystemHelper.IsTemporaryFile(path)) {
            return false;
          }

          // Do not process paths without cloud tags
          return cloudFilterApi.HasCloudTag(path);
        } catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException) {
          logger.LogInformation("Failed to set pin state for file because it was not found.");
          return false;
        } catch (Exception ex) {
          exceptionHandler.HandleAsWarning(ex, "Failed to set pin state for file: `" + _pathHashConverter.GetHashedPath(path) + "`");
          return false;
        }
      }

      void ProcessPath(string path) {
        try {
          if (ShouldProcessPath(path) == false) {
            return;
          }

          // Read before the placeholder query so both decisions below use the same hidden flag.
          var hidden = fileOperationWrapper.IsHidden(path);

          // Any COMException other than ERROR_MORE_DATA is swallowed here and leaves the info
          // null, so the null check below ends processing.
          BasicPlaceholderInfo<FileIdentity>? placeholderInfo = null;
          try {
            placeholderInfo = cloudFilterApi.GetBasicPlaceholderInfo(path);
          } catch (COMException ex) {
            if (NativeExceptions.IsWin32Error(ex, WIN32_ERROR.ERROR_MORE_DATA)) {
              // Attributes change operation can arrive before the initial hydration operation.
              // Such requests are invalid from Cloud Filter API perspective. Fail silently.
              logger.LogDebug("Changing pin state for file with invalid size metadata, aborting");
              return;
            }
          }

          if (placeholderInfo == null) {
            logger.LogInformation("Pin state changed for file that doesn't have info, exiting early");
            return;
          }

          // File is definitely a placeholder and is already excluded
          var isAlreadyExcluded = placeholderInfo.PinState == FilePinState.Excluded;

          // We have to respect that Cloud Filter is not able to read `IsPlaceholder` data when the file is located at the sync root
          // and stored placeholder pin state otherwise
          if (fileOperationWrapper.FileExists(path) && rootPathProvider.IsInRoot(path)) {
            // Mark files in the root as excluded. This prevents them from creating unexpected unpinned placeholder entries afterwards
            if (isAlreadyExcluded) {
              // Already excluded in the root means an earlier pass has handled it, which avoids
              // reverting again on the attribute change that call itself raises.
              return;
            }

            logger.LogDebug("File was moved to root, setting pin state for `{Path}` to excluded", path);

            cloudFilterApi.RevertPlaceholder(path);
            cloudFilterApi.SetPinState(path, FilePinState.Excluded, FilePinFlags.None);
            return;
          }

          // Only handle these two states
          if (!isAlreadyExcluded && !hidden) {
            // Unsupported state, exit early
            return;
          }

          // Reset windows attributes by setting them to the correct state
          var newState = hidden
            ? FilePinState.Excluded
            : FilePinState.Inherit;

          logger.LogDebug("Setting pin state for file {path} to {state}", path, newState);

          // Set the state after deciding on the new state
          cloudFilterApi.SetPinState(path, newState, FilePinFlags.Recurse);
        } catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException) {
          logger.LogInformation("Failed to set pin state for file because it was not found.");
        } catch (Exception ex) {
          exceptionHandler.HandleAsWarning(ex, "Failed to set pin state for file: `" + _pathHashConverter.GetHashedPath(path) + "`");
        }
      }

      async Task<Unit> ProcessPaths(string[] paths) {
        logger.LogDebug("Processing pin batch of {Count}", paths.Length);
        // Paths are processed one after another on a worker thread; one failing path is caught
        // inside ProcessPath and does not stop the rest.
        await Task.Run(() => {
          foreach (var path in paths) {
            ProcessPath(path);
          }
        });

        logger.LogDebug("Done processing pin batch of {Count}", paths.Length);

        return Unit.Default;
      }

      // Attribute changes and files created or renamed into the tree feed one queue; paths that
      // repeat while a batch runs are merged into the next batch.
      _subscription = attributeChangeSource.AttributeChangesObservable
        .Merge(
          fileSystemChangeSource.ChangesObservable
            .Where(x => x.ChangeType is FileChangeType.Created or FileChangeType.Renamed)
            .Select(x => x.FilePath)
        )
        .AccumulateUniqueWhileProcessing(ProcessPaths)
        .SubscribeHandled(exceptionHandler);
    }

    public void Dispose() {
      _subscription.Dispose();
    }
  }
}
