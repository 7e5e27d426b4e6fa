/*
 * Turns a FileSystemWatcher over the sync root into a shared stream of FileChangeModel values. The
 * constructor sets the watcher's filters, buffer size and handlers, then builds ChangesObservable
 * on a subject that every handler pushes into. Nothing is reported until StartWatchingRoot sets
 * the path and enables events, and StopWatchingRoot only disables them, so watching can be
 * restarted. Watcher errors go to the exception handler, not into the stream.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.Reactive.Observable;
using R3;

namespace EvriLix.FileSystem.Services;

internal sealed class FileSystemChangeWatcher
    : IFileSystemChangeWatcher
    , IFileSystemChangeSource
    , IDisposable
{
    /// <summary>
    /// Dimension of the buffer used by the FileSystemWatcher.
    /// </summary>
    private const int BUFFER_SIZE = 32384;

    private readonly FileSystemWatcher _fileSystemWatcher = new();
    private readonly Subject<FileChangeModel> _fileChangesSubject = new();
    private readonly IExceptionHandler _exceptionHandler;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<FileSystemChangeWatcher> _logger;

    public FileSystemChangeWatcher(ILogger<FileSystemChangeWatcher> logger, IExceptionHandler exceptionHandler, ISyncRootPathProvider pathProvider, ITimeProvidersSource timeProviderSource)
    {
        _logger = logger;
        _pathProvider = pathProvider;
        _exceptionHandler = exceptionHandler;

        // FileName and DirectoryName cover creating, deleting and renaming entries, and LastWrite
        // makes content edits raise Changed.
        _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
        _fileSystemWatcher.IncludeSubdirectories = true;
        // A larger internal buffer lowers the chance of overflow when many changes arrive
        // together; an overflow reaches OnError, not the stream.
        _fileSystemWatcher.InternalBufferSize = BUFFER_SIZE;

        _fileSystemWatcher.Changed += OnChanged;
        _fileSystemWatcher.Created += OnCreated;
        _fileSystemWatcher.Deleted += OnDeleted;
        _fileSystemWatcher.Renamed += OnRenamed;
        _fileSystemWatcher.Error += OnError;

        // ObserveOn moves delivery off the watcher's callback thread onto the default time
        // provider. Publish plus RefCount shares one subscription among all subscribers,
        // connecting on the first and disconnecting after the last, and the subject keeps nothing
        // for late subscribers.
        ChangesObservable = _fileChangesSubject
            // https://github.com/Cysharp/R3/blob/main/README.md#timeprovider-integration
            // https://github.com/Cysharp/R3/blob/main/README.md#multicast-observers-share-lifecycle-subscribe-and-unsubscribe-timing-etc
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
        _fileSystemWatcher.EnableRaisingEvents = false;
    }

    private void StartWatching(string pathToWatch)
    {
        // The path is assigned before events are enabled, so the watcher starts directly on the
        // root.
        _fileSystemWatcher.Path = pathToWatch;
        _fileSystemWatcher.EnableRaisingEvents = true;
    }

    public Observable<FileChangeModel> ChangesObservable { get; }

    private void HandleFileChanged(FileChangeModel changeModel)
    {
        _fileChangesSubject.OnNext(changeModel);
    }

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        // Only renames carry an old path; the other event kinds pass an empty string.
        HandleFileChanged(new FileChangeModel(e.FullPath, string.Empty, FileChangeType.Changed));
    }

    private void OnCreated(object sender, FileSystemEventArgs e)
    {
        HandleFileChanged(new FileChangeModel(e.FullPath, string.Empty, FileChangeType.Created));
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        HandleFileChanged(new FileChangeModel(e.FullPath, e.OldFullPath, FileChangeType.Renamed));
    }

    private void OnDeleted(object sender, FileSystemEventArgs e)
    {
        HandleFileChanged(new FileChangeModel(e.FullPath, string.Empty, FileChangeType.Deleted));
    }

    private void OnError(object sender, ErrorEventArgs e)
    {
        // GetException can yield null, which LogException ignores.
        LogException(e.GetException());
    }

    private void LogException(Exception? ex)
    {
        if (ex is not null)
        {
            _exceptionHandler.HandleAsError(ex, "FileSystemWatcher encountered an exception");
        }
    }

    public void Dispose()
    {
        // The watcher is disposed first, so its handlers stop before the subject they push into is
        // disposed.
        _fileSystemWatcher.Dispose();
        _fileChangesSubject.Dispose();
    }
}
