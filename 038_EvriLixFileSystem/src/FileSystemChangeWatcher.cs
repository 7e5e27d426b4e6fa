/*
 * Wraps a FileSystemWatcher over the sync root and republishes its created, changed, deleted and
 * renamed events as FileChangeModel values on one shared observable. The constructor configures
 * the watcher and attaches the handlers, and each handler pushes a model into a subject.
 * StartWatchingRoot points the watcher at the root path and turns events on, and StopWatchingRoot
 * turns them off. Watcher errors go to the exception handler, and Dispose releases both the
 * watcher and the subject.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

using R3;

namespace EvriLix.FileSystem;

internal sealed class FileSystemChangeWatcher : IFileSystemChangeWatcher, IFileSystemChangeSource
{
    /// <summary>
    /// Size in bytes of the watcher's internal event buffer. If it overflows, events are lost and
    /// the Error event fires, which OnError reports.
    /// </summary>
    private const int BUFFER_SIZE = 32384;
    private readonly IExceptionHandler _exceptionHandler;

    private readonly FileSystemWatcher _fileSystemWatcher = new FileSystemWatcher();
    private readonly Subject<FileChangeModel> _fileChangesSubject = new Subject<FileChangeModel>();
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<FileSystemChangeWatcher> _logger;

    public FileSystemChangeWatcher(
        ILogger<FileSystemChangeWatcher> logger,
        IExceptionHandler exceptionHandler,
        ISyncRootPathProvider pathProvider,
        ITimeProvidersSource timeProviderSource)
    {
        _logger = logger;
        _pathProvider = pathProvider;
        _exceptionHandler = exceptionHandler;

        // Watches names and last-write times for both files and directories, through every
        // subdirectory.
        _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
        _fileSystemWatcher.IncludeSubdirectories = true;
        _fileSystemWatcher.InternalBufferSize = BUFFER_SIZE;

        _fileSystemWatcher.Changed += OnChanged;
        _fileSystemWatcher.Created += OnCreated;
        _fileSystemWatcher.Deleted += OnDeleted;
        _fileSystemWatcher.Renamed += OnRenamed;
        _fileSystemWatcher.Error += OnError;

        // Delivery is moved onto the default time provider, and Publish plus RefCount lets all
        // subscribers share one subscription to the subject.
        ChangesObservable = _fileChangesSubject
            .ObserveOn(timeProviderSource.Default)
            .Publish()
            .RefCount();
    }

    public void StartWatchingRoot()
    {
        StartWatching(_pathProvider.GetRootPath().ToString());
    }

    public void StopWatchingRoot()
    {
        _fileSystemWatcher.EnableRaisingEvents = false;
    }

    private void StartWatching(string pathToWatch)
    {
        // The path is assigned before events are enabled, so the watcher starts on the current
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
        // Only renames fill the old path; every other change type passes an empty string.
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
        LogException(e.GetException());
    }

    /// <summary>
    /// GetException can return null, and a null is skipped rather than reported.
    /// </summary>
    private void LogException(Exception? ex)
    {
        if (ex is not null)
        {
            _exceptionHandler.HandleAsError(ex, "FileSystemWatcher encountered an exception");
        }
    }

    public void Dispose()
    {
        _fileSystemWatcher.Dispose();
        _fileChangesSubject.Dispose();
    }
}
