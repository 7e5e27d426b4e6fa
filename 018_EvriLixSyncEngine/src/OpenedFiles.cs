/*
 * Counts how many times each process currently holds each file open, keyed by file id and process
 * id, from the open and close callback streams. All three subscriptions synchronize on the
 * dictionary's SyncRoot, so updates and the cleanup pass never interleave. A close that arrives
 * with no entry leaves a count of -1, which a later open cancels. Every five seconds, entries
 * whose process is no longer running are dropped.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.SyncEngine;

public class OpenedFiles : IOpenedFiles
{
    private readonly ObservableDictionary<
        (FileId FileId, uint ProcessId),
        LockedFileByProcessInfo
    > _openedSessions = new();

    public ObservableDictionary<
        (FileId FileId, uint ProcessId),
        LockedFileByProcessInfo
    > OpenedSessions => _openedSessions;

    public OpenedFiles(ICallbacksSource callbacksSource, ILogger<OpenedFiles> logger)
    {
        SubscribeToOpenEvents(callbacksSource);
        SubscribeToCloseEvents(callbacksSource);
        SubscribeToStaleSessionCleanup(logger);
    }

    private void SubscribeToOpenEvents(ICallbacksSource callbacksSource)
    {
        callbacksSource
            .OpenSource
            .Synchronize(_openedSessions.SyncRoot)
            .Subscribe(data =>
            {
                // Callbacks without process info cannot form a key and are ignored.
                if (data.ProcessInfo == null) return;

                var key = (data.FileId, data.ProcessInfo.ProcessId);
                if (_openedSessions.TryGetValue(key, out var existing))
                {
                    // A -1 entry records a close seen before its open; this open balances it, so
                    // the entry is removed instead of holding a count of 0.
                    if (existing.Count == -1){
                        _openedSessions.Remove(key);
                        return;
                    }

                    // The record is replaced with a copy carrying the new count, so two opens give
                    // Count 2.
                    _openedSessions[key] = existing with { Count = existing.Count + 1 };
                }
                else
                {
                    _openedSessions.Add(key, new LockedFileByProcessInfo
                    {
                        Count = 1,
                        FileId = data.FileId,
                        Path = data.Path.ToString(),
                        ProcessInfo = data.ProcessInfo
                    });
                }
            });
    }

    private void SubscribeToCloseEvents(ICallbacksSource callbacksSource)
    {
        callbacksSource
            .CloseSource
            .Synchronize(_openedSessions.SyncRoot)
            .Subscribe(data =>
            {
                if (data.ProcessInfo == null) return;

                var key = (data.FileId, data.ProcessInfo.ProcessId);
                if (_openedSessions.TryGetValue(key, out var existing))
                {
                    // Example: after two opens Count is 2; the first close leaves 1 and the second
                    // removes the entry, so a zero count is never stored.
                    if (existing.Count == 1)
                    {
                        _openedSessions.Remove(key);
                        return;
                    }

                    _openedSessions[key] = existing with { Count = existing.Count - 1 };
                }
                else
                {
                    // Placeholder for a close whose open was not seen; the matching open removes
                    // it.
                    _openedSessions.Add(key, new LockedFileByProcessInfo
                    {
                        Count = -1,
                        FileId = data.FileId,
                        Path = data.Path.ToString(),
                        ProcessInfo = data.ProcessInfo
                    });
                }
            });
    }

    /// <summary>
    /// Periodically removes sessions for processes that are no longer running.
    /// This handles cases where a close callback is lost (e.g. Office apps on Windows 11
    /// that don't send proper close notifications via the cloud filter API).
    /// </summary>
    private void SubscribeToStaleSessionCleanup(ILogger logger)
    {
        Observable
            .Interval(TimeSpan.FromSeconds(5))
            .Synchronize(_openedSessions.SyncRoot)
            .Subscribe(_ =>
            {
                // Removals wait until after the loop so the dictionary is not changed while it is
                // being enumerated.
                var staleKeys = new List<(FileId FileId, uint ProcessId)>();
                // Remembers processes already found gone, so later entries for the same process
                // skip the lookup.
                var deadPids = new HashSet<uint>();

                foreach (var kvp in _openedSessions)
                {
                    var pid = kvp.Key.ProcessId;
                    try
                    {
                        if (deadPids.Contains(pid))
                        {
                            staleKeys.Add(kvp.Key);
                            continue;
                        }

                        // Only existence matters: the returned Process is discarded, and a missing
                        // process surfaces as ArgumentException.
                        Process.GetProcessById((int)pid);
                        // Process is still running, keep the session
                    }
                    catch (ArgumentException)
                    {
                        // Process no longer exists
                        deadPids.Add(pid);
                        // Placeholder -1 entries of a process that has exited are removed as well.
                        staleKeys.Add(kvp.Key);
                    }
                }

                foreach (var key in staleKeys)
                {
                    _openedSessions.Remove(key);
                }
            });
    }
}
