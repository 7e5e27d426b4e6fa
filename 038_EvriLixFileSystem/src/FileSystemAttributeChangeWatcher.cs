/*
 * Raises an event for every attribute change anywhere below the sync root and republishes the
 * changed full path as a stream. The watcher is configured once in the constructor, pointed at the
 * root path by StartWatchingRoot and paused by StopWatchingRoot. Paths are delivered on the
 * default time provider and shared through one published subscription, and watcher errors are
 * reported as errors.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.FileSystem {
  // Watches placeholder attributes to tell when they are changed by something else
  internal sealed class FileSystemAttributeChangeWatcher : IFileSystemChangeWatcher, IFileAttributeChangeSource, IDisposable {
    private const int BUFFER_SIZE = 32384;
    private readonly IExceptionHandler _exceptionHandler;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly Subject<string> _fileAttributeChangesSubject = new();
    private readonly FileSystemWatcher _fileSystemWatcher = new();

    public FileSystemAttributeChangeWatcher(
      ILogger<FileSystemAttributeChangeWatcher> logger,
      IExceptionHandler exceptionHandler,
      ISyncRootPathProvider pathProvider,
      ITimeProvidersSource timeProviderSource
    ) {
      _fileSystemWatcher.NotifyFilter = NotifyFilters.Attributes;
      _fileSystemWatcher.IncludeSubdirectories = true;
      _exceptionHandler = exceptionHandler;
      _pathProvider = pathProvider;
      _fileSystemWatcher.InternalBufferSize = BUFFER_SIZE;
      _fileSystemWatcher.Changed += OnChanged;
      _fileSystemWatcher.Error += OnError;
      // Publish with RefCount shares one subject subscription among all subscribers and drops it
      // when the last one leaves.
      AttributeChangesObservable = _fileAttributeChangesSubject
        .ObserveOn(timeProviderSource.Default)
        .Publish()
        .RefCount();
    }

    public void StartWatchingRoot() {
      StartWatching(_pathProvider.GetRootPath().ToString());
    }

    /// <summary>
    /// Only pauses events; the next StartWatchingRoot reads the root path again before re-enabling.
    /// </summary>
    public void StopWatchingRoot() {
      _fileSystemWatcher.EnableRaisingEvents = false;
    }

    private void StartWatching(string pathToWatch) {
      _fileSystemWatcher.Path = pathToWatch;
      _fileSystemWatcher.EnableRaisingEvents = true;
    }

    public Observable<string> AttributeChangesObservable { get; }

    /// <summary>
    /// Runs on the watcher's own thread; ObserveOn in the published stream moves delivery onto the
    /// default time provider.
    /// </summary>
    private void OnChanged(object sender, FileSystemEventArgs e) {
      _fileAttributeChangesSubject.OnNext(e.FullPath);
    }

    private void OnError(object sender, ErrorEventArgs e) {
      LogException(e.GetException());
    }

    /// <summary>
    /// A null exception from the error event is ignored.
    /// </summary>
    private void LogException(Exception? ex) {
      if (ex != null) {
        _exceptionHandler.HandleAsError(ex, "Attribute watcher encountered an exception", true);
      }
    }

    public void Dispose() {
      _fileAttributeChangesSubject.Dispose();
      _fileSystemWatcher.Dispose();
    }
  }
}
