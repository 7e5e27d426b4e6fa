/*
 * Watches the sync root and its subdirectories for file name, directory name and last-write
 * changes using FileSystemWatcher. Each watcher event becomes a FileWatcherEvent, which is pushed
 * into one subject and exposed through ChangesObservable. Watcher errors go to the exception
 * handler instead of the stream. StartWatchingRoot begins delivery, StopWatchingRoot pauses it,
 * and Dispose releases the watcher and then the subject.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.FileSystem;

internal sealed class FileWatcher
    : IFileSystemChangeWatcher,
        IFileWatcherEventsSource
{
    private const int BUFFER_SIZE = 1048576; // this value is currently max value, do not make it bigger

    private readonly FileSystemWatcher _fileSystemWatcher = new FileSystemWatcher();
    private readonly Subject<FileWatcherEvent> _fileChangesSubject = new Subject<FileWatcherEvent>();
    private readonly IExceptionHandler _exceptionHandler;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<FileWatcher> _logger;

    public FileWatcher(
        ILogger<FileWatcher> logger,
        IExceptionHandler exceptionHandler,
        ISyncRootPathProvider pathProvider,
        ITimeProvidersSource timeProviderSource
    )
    {
        this._logger = logger;
        this._pathProvider = pathProvider;
        this._exceptionHandler = exceptionHandler;

        // Only name and last-write changes raise Changed. Attribute, size or security changes
        // alone produce no event.
        _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName
            | NotifyFilters.DirectoryName
            | NotifyFilters.LastWrite;
        _fileSystemWatcher.IncludeSubdirectories = true;
        // 1048576 bytes is 1 MiB. A larger buffer lets bursts of changes queue up before the
        // watcher reports an overflow through Error.
        _fileSystemWatcher.InternalBufferSize = BUFFER_SIZE;
        _fileSystemWatcher.Changed += OnChanged;
        _fileSystemWatcher.Created += OnCreated;
        _fileSystemWatcher.Deleted += OnDeleted;
        _fileSystemWatcher.Renamed += OnRenamed;
        _fileSystemWatcher.Error += OnError;

        // ObserveOn moves delivery off the watcher's callback threads onto the default time
        // provider. Publish().RefCount() shares one subscription to the subject among all
        // subscribers. Events raised while nobody is subscribed are lost, because the subject does
        // not replay them.
        ChangesObservable = _fileChangesSubject.ObserveOn(timeProviderSource.Default).Publish().RefCount();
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
        // Path must be set before raising is enabled, since enabling needs a valid directory.
        _fileSystemWatcher.Path = pathToWatch;
        _fileSystemWatcher.EnableRaisingEvents = true;
    }

    public Observable<FileWatcherEvent> ChangesObservable { get; }

    /// <summary>
    /// Every watcher callback funnels through here, so all event kinds share the same stream and
    /// ordering.
    /// </summary>
    private void HandleFileChanged(FileWatcherEvent watcherEvent)
    {
        _fileChangesSubject.OnNext(watcherEvent);
    }

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        // EventTime records when the callback ran, in UTC, not the change time stored on disk.
        // OldFilePath is empty for every kind except Renamed.
        HandleFileChanged(
            new FileWatcherEvent
            {
                FilePath = e.FullPath,
                OldFilePath = string.Empty,
                EventType = FileWatcherEventType.Updated,
                EventTime = DateTimeOffset.UtcNow,
            }
        );
    }

    private void OnCreated(object sender, FileSystemEventArgs e)
    {
        HandleFileChanged(
            new FileWatcherEvent
            {
                FilePath = e.FullPath,
                OldFilePath = string.Empty,
                EventType = FileWatcherEventType.Created,
                EventTime = DateTimeOffset.UtcNow,
            }
        );
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        // Only renames carry both paths: FilePath is the new full path and OldFilePath the
        // previous one.
        HandleFileChanged(
            new FileWatcherEvent
            {
                FilePath = e.FullPath,
                OldFilePath = e.OldFullPath,
                EventType = FileWatcherEventType.Renamed,
                EventTime = DateTimeOffset.UtcNow,
            }
        );
    }

    private void OnDeleted(object sender, FileSystemEventArgs e)
    {
        HandleFileChanged(
            new FileWatcherEvent
            {
                FilePath = e.FullPath,
                OldFilePath = string.Empty,
                EventType = FileWatcherEventType.Deleted,
                EventTime = DateTimeOffset.UtcNow,
            }
        );
    }

    private void OnError(object? sender, ErrorEventArgs e)
    {
        LogException(e.GetException());
    }

    /// <summary>
    /// A null exception is ignored. Otherwise it is thrown and caught right here, so the handler
    /// receives it from a catch block and logs it as an error with a fixed message.
    /// </summary>
    private void LogException(Exception? ex)
    {
        if (ex is null)
        {
            return;
        }

        try
        {
            throw ex;
        }
        catch (Exception handledEx)
        {
            _exceptionHandler.HandleAsError(handledEx, "FileSystemWatcher encountered an exception");
        }
    }

    /// <summary>
    /// The watcher is disposed first, so the source of events stops before the subject it feeds.
    /// </summary>
    public void Dispose()
    {
        _fileSystemWatcher.Dispose();
        _fileChangesSubject.Dispose();
    }
}
