/*
 * Watches the root folder and its subfolders for attribute changes and republishes each changed
 * full path as an observable. The watcher raises nothing until StartWatchingRoot sets its path and
 * enables events. Paths pass through a subject, are delivered on the supplied time provider and
 * are shared by all subscribers. Watcher errors go to the exception handler.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared;
using R3;

namespace EvriLix.FileSystem.Services;

internal sealed class FileSystemAttributeChangeWatcher : IFileSystemChangeWatcher, IFileAttributeChangeSource
{
    /// <summary>
    /// Enlarged internal buffer so bursts of attribute events are less likely to overflow before
    /// they are read.
    /// </summary>
    private const int BUFFER_SIZE = 32384;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IExceptionHandler _exceptionHandler;

    private readonly Subject<string> _fileAttributeChangesSubject = new Subject<string>();
    private readonly FileSystemWatcher _fileSystemWatcher = new FileSystemWatcher();

    public FileSystemAttributeChangeWatcher(ILogger<FileSystemAttributeChangeWatcher> logger,
                                            IExceptionHandler exceptionHandler,
                                            ISyncRootPathProvider pathProvider,
                                            Shared.Contracts.Reactive.ITimeProvidersSource timeProviderSource)
    {
        // Only attribute changes, such as toggling the hidden flag, raise Changed. Content or name
        // changes do not.
        _fileSystemWatcher.NotifyFilter = NotifyFilters.Attributes;
        _fileSystemWatcher.IncludeSubdirectories = true;

        _exceptionHandler = exceptionHandler;
        _pathProvider = pathProvider;

        _fileSystemWatcher.InternalBufferSize = BUFFER_SIZE;
        _fileSystemWatcher.Changed += OnChanged;
        _fileSystemWatcher.Error += OnError;
        // Publish with RefCount shares a single subject subscription among all observers.
        // ObserveOn moves delivery off the watcher's callback thread.
        AttributeChangesObservable =
            _fileAttributeChangesSubject
            .ObserveOn(timeProviderSource.Default)
            .Publish()
            .RefCount();
    }

    public void StartWatchingRoot()
    {
        StartWatching(_pathProvider.GetRootPath());
    }

    public void StopWatchingRoot()
    {
        // Only disables events; the path is kept, so StartWatchingRoot can enable them again.
        _fileSystemWatcher.EnableRaisingEvents = false;
    }

    private void StartWatching(string pathToWatch)
    {
        // The path must be set before events are enabled. Calling this again re-targets the same
        // watcher.
        _fileSystemWatcher.Path = pathToWatch;
        _fileSystemWatcher.EnableRaisingEvents = true;
    }

    public Observable<string> AttributeChangesObservable { get; }

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        _fileAttributeChangesSubject.OnNext(e.FullPath);
    }

    private void OnError(object sender, ErrorEventArgs e)
    {
        // GetException can return null, which LogException ignores.
        LogException(e.GetException());
    }

    private void LogException(Exception? ex)
    {
        if (ex is not null)
        {
            _exceptionHandler.HandleAsError(ex, "Attribute watcher encountered an exception");
        }
    }

    public void Dispose()
    {
        // The subject is disposed first, so any late event from the watcher can no longer reach
        // subscribers.
        _fileAttributeChangesSubject.Dispose();
        _fileSystemWatcher.Dispose();
    }
}
