/*
 * Receives file system change notifications over IPC and raises them again as local events for
 * in-process subscribers. Each Notify method wraps the incoming data in event args and passes the
 * event invocation to the task manager to run in the background. It then returns a completed task
 * at once, so the IPC caller never waits for subscribers to finish.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Events;
using EvriLix.Data.Enums;
using EvriLix.SystemBase.Utils;
using EvriLix.Data.Client.Contracts;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Services
{
    [AppScope(Scope.SharedInstance, true, AppUsing.SecondaryApp)]
    public class FileSystemEventIpcService: IFileSystemEventIpcService, IFileSystemEventSource
    {
        
        #region Events
        public event EventHandler<FileSystemChangeArgs> FileSystemChanged;
        public event EventHandler<WatcherEventArgs> WatcherEventFired;
        #endregion

        #region Fields
        private readonly ITaskManager _taskManager;
        #endregion

        #region Constructor
        public FileSystemEventIpcService(ITaskManager taskManager)
        {
            _taskManager = taskManager;
        }
        #endregion
        
        #region Implementation
        public Task NotifyFileSystemChanged(FileSystemChangeRequest request)
        {
            // With no subscribers, no args are built and nothing is scheduled.
            if (FileSystemChanged == null)
            {
                return Task.CompletedTask;
            }
            
            FileSystemChangeArgs args = new FileSystemChangeArgs(request.ChangeType, request.FullPath, request.OldFullPath);
            // FileSystemChanged.Invoke binds the delegate as it stands at this moment, so handlers
            // added later are not called for this change.
            _taskManager.RunInBackground<FileSystemEventIpcService, FileSystemChangeArgs>(FileSystemChanged.Invoke, this, args);
            return Task.CompletedTask;
        }
        
        public Task NotifyWatcherEventFired(Dictionary<FileSystemChangeType, ulong> watcherEventCounts)
        {
            // The same pattern as above: skip when nobody listens, otherwise hand the invocation
            // to the background task runner.
            if (WatcherEventFired == null)
            {
                return Task.CompletedTask;
            }
            
            WatcherEventArgs args = new WatcherEventArgs(watcherEventCounts);
            _taskManager.RunInBackground<FileSystemEventIpcService, WatcherEventArgs>(WatcherEventFired.Invoke, this, args);
            return Task.CompletedTask;
        }
        #endregion
        
    }
}
