/*
 * Keeps a live count of how many times each process has a file open, keyed by file and process id
 * and fed by the open and close callbacks. Every change, including a five-second sweep that drops
 * entries for processes that no longer exist, runs under the dictionary's SyncRoot, so the
 * handlers and the sweep never interleave. Callbacks without process information are ignored.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.SyncEngine.Core.Services;

public class OpenedFiles : IOpenedFiles
{
    private readonly ObservableDictionary<(FileId FileId, uint ProcessId), LockedFileByProcessInfo> _openedSessions =
        new();

    public OpenedFiles(ICallbacksSource callbacksSource, ILogger<OpenedFiles> logger)
    {
        SubscribeToOpenEvents(callbacksSource);
        SubscribeToCloseEvents(callbacksSource);
        SubscribeToStaleSessionCleanup(logger);
    }

    public ObservableDictionary<(FileId, uint), LockedFileByProcessInfo> OpenedSessions =>
        _openedSessions;

    private void SubscribeToOpenEvents(ICallbacksSource callbacksSource)
    {
        callbacksSource
            .OpenSource
            .Synchronize(_openedSessions.SyncRoot)
            .Subscribe(data =>
            {
                if (data.ProcessInfo is null)
                {
                    return;
                }

                var key = (data.FileId, data.ProcessInfo.ProcessId);

                // Example: open, open, close leaves Count 1, and a further close removes the key.
                // A -1 entry left by an earlier unmatched close is cancelled by this open, so the
                // key disappears instead of counting 0.
                if (_openedSessions.TryGetValue(key, out var existing))
                {
                    if (existing.Count == -1)
                    {
                        _openedSessions.Remove(key);
                    }
                    else
                    {
                        _openedSessions[key] = existing with { Count = existing.Count + 1 };
                    }
                }
                else
                {
                    _openedSessions.Add(
                        key,
                        new LockedFileByProcessInfo
                        {
                            Count = 1, FileId = data.FileId, Path = data.Path.ToString(), ProcessInfo = data.ProcessInfo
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
                if (data.ProcessInfo is null)
                {
                    return;
                }

                var key = (data.FileId, data.ProcessInfo.ProcessId);

                if (_openedSessions.TryGetValue(key, out var existing))
                {
                    // Reaching Count 1 on a close means the last open is gone, so the entry is
                    // removed rather than kept at 0.
                    if (existing.Count == 1)
                    {
                        _openedSessions.Remove(key);
                    }
                    else
                    {
                        _openedSessions[key] = existing with { Count = existing.Count - 1 };
                    }
                }
                else
                {
                    // A close seen before its open is stored with Count -1, so the matching open
                    // removes it instead of leaving a session with a count of 1.
                    _openedSessions.Add(
                        key,
                        new LockedFileByProcessInfo
                        {
                            Count = -1, FileId = data.FileId, Path = data.Path.ToString(), ProcessInfo = data.ProcessInfo
                        });
                }
            });
    }

    private void SubscribeToStaleSessionCleanup(ILogger logger)
    {
        Observable.Interval(TimeSpan.FromSeconds(5))
            .Synchronize(_openedSessions.SyncRoot)
            .Subscribe(_ =>
            {
                var stale = new List<(FileId FileId, uint ProcessId)>();
                var deadProcessIds = new HashSet<uint>();

                foreach (var (key, session) in _openedSessions)
                {
                    try
                    {
                        // A process already found dead earlier in this sweep is not looked up
                        // again.
                        if (deadProcessIds.Contains(key.ProcessId))
                        {
                            stale.Add(key);
                            continue;
                        }

                        // GetProcessById throws ArgumentException when no process with that id is
                        // running; the returned object is used only for that check.
                        Process.GetProcessById((int)key.ProcessId);
                    }
                    catch (ArgumentException)
                    {
                        deadProcessIds.Add(key.ProcessId);
                        stale.Add(key);
                    }
                }

                // Keys are collected first and removed after the loop, so the dictionary is not
                // modified while it is being enumerated.
                foreach (var key in stale)
                {
                    _openedSessions.Remove(key);
                }
            });
    }
}
