using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using R3;
using System.IO;

namespace EvriLix.FileSystem.Services.V4;

/// <summary>
/// Wraps a FileSystemWatcher over the sync root and republishes its notifications as one shared
/// observable stream.
/// </summary>
internal sealed class FileWatcher : IFileSystemChangeWatcher, IFileWatcherEventsSource
{
    /// <summary>
    /// 1048576 bytes is 1 MB; a larger buffer lowers the chance of overflow errors during bulk
    /// changes.
    /// </summary>
    private const int BUFFER_SIZE = 1048576; // 1 MB
    private readonly IExceptionHandler _exceptionHandler;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<FileWatcher> _logger;
    private readonly FileSystemWatcher _fileSystemWatcher = new();
    private readonly Subject<FileWatcherEvent> _fileChangesSubject = new();

    /// <summary>
    /// We need to initialize this observable in every service, because each service will have it's own thread, that will be waiting for events.
    /// Subject OnNext events will be run in this thread too.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="exceptionHandler"></param>
    /// <param name="pathProvider"></param>
    /// <param name="timeProviderSource"></param>
    public FileWatcher(ILogger<FileWatcher> logger,
        IExceptionHandler exceptionHandler,
        ISyncRootPathProvider pathProvider,
        ITimeProvidersSource timeProviderSource)
    {
        _logger = logger;
        _pathProvider = pathProvider;
        _exceptionHandler = exceptionHandler;
        // Change filter to receive a more detailed notification.
        _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName
                                          | NotifyFilters.DirectoryName
                                          | NotifyFilters.LastWrite;
        // Include subdirectories
        _fileSystemWatcher.IncludeSubdirectories = true;
        // Set buffer size to 1 MB for better performance and less events lost when bulk moving files.
        _fileSystemWatcher.InternalBufferSize = BUFFER_SIZE;
        // Add event handlers.
        _fileSystemWatcher.Changed += OnChanged;
        _fileSystemWatcher.Created += OnCreated;
        _fileSystemWatcher.Deleted += OnDeleted;
        _fileSystemWatcher.Renamed += OnRenamed;
        _fileSystemWatcher.Error += OnError;

        // Events are moved off the watcher's callback thread onto the default time provider, and
        // Publish with RefCount shares one subscription among all observers, connecting on the
        // first and disconnecting after the last.
        ChangesObservable = _fileChangesSubject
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
        // Only stops raising events; the path stays set, so StartWatchingRoot can resume by
        // setting it again.
        _fileSystemWatcher.EnableRaisingEvents = false;
    }

    private void StartWatching(string pathToWatch)
    {
        // Path must be set before EnableRaisingEvents, because the watcher needs a directory to
        // start.
        _fileSystemWatcher.Path = pathToWatch;
        // Begin watching.
        _fileSystemWatcher.EnableRaisingEvents = true;
    }

    #region Subject
    /// <summary>
    /// Observable sequence of file changes.
    /// </summary>
    public Observable<FileWatcherEvent> ChangesObservable { get; }

    #endregion

    #region Helpers
    /// <summary>
    /// Called on the watcher's notification threads; ChangesObservable is switched to another
    /// thread downstream.
    /// </summary>
    private void HandleFileChanged(FileWatcherEvent watcherEvent)
    {
        _fileChangesSubject.OnNext(watcherEvent);
    }
    #endregion

    #region EventHandlers

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        // File/Directory changed, enqueue the event.
        HandleFileChanged(new FileWatcherEvent
        {
            FilePath = e.FullPath,
            OldFilePath = string.Empty,
            EventType = FileWatcherEventType.Changed,
            EventTime = DateTimeOffset.UtcNow
        });
    }

    private void OnCreated(object sender, FileSystemEventArgs e)
    {
        // File/Directory created, enqueue the event.
        HandleFileChanged(new FileWatcherEvent
        {
            FilePath = e.FullPath,
            OldFilePath = string.Empty,
            EventType = FileWatcherEventType.Created,
            EventTime = DateTimeOffset.UtcNow
        });
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        // The only event that fills OldFilePath; the others set it to an empty string.
        HandleFileChanged(new FileWatcherEvent
        {
            FilePath = e.FullPath,
            OldFilePath = e.OldFullPath,
            EventType = FileWatcherEventType.Renamed,
            EventTime = DateTimeOffset.UtcNow
        });
    }

    private void OnDeleted(object sender, FileSystemEventArgs e)
    {
        // File/Directory deleted, enqueue the event.
        HandleFileChanged(new FileWatcherEvent
        {
            FilePath = e.FullPath,
            OldFilePath = string.Empty,
            EventType = FileWatcherEventType.Deleted,
            EventTime = DateTimeOffset.UtcNow
        });
    }

    /// <summary>
    /// Watcher errors, including buffer overflows, are only reported; the subject is not faulted,
    /// so subscribers keep receiving later events.
    /// </summary>
    private void OnError(object sender, ErrorEventArgs e)
    {
        LogException(e.GetException());
    }

    private void LogException(Exception ex)
    {
        // A null exception is ignored, so nothing is reported for it.
        if (ex == null) return;

        // Rethrow and then catch the exception to get stack trace
        // and other useful information before logging it.
        try
        {
            // Throwing here gives the exception a stack trace before it reaches the handler;
            // "throw ex" is used on purpose, as the exception was not caught here to begin with.
            throw ex;
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsError(exception, "FileSystemWatcher encountered an exception");
        }
    }
    #endregion

    #region Resources

    /// <summary>
    /// The watcher is disposed first, so no further events reach the subject after the subject has
    /// been disposed.
    /// </summary>
    public void Dispose()
    {
        _fileSystemWatcher.Dispose();
        _fileChangesSubject.Dispose();
    }
    #endregion
}
