/*
 * Lifts the view-only deny on a set of items while some async work runs, then puts it back. Lifts
 * are counted per file id under one lock, so runs that overlap on the same item share a single
 * lift. Only the last release restores the deny, and only when the first lift succeeded. Both
 * overloads acquire every target before the work and release every target in a finally, including
 * when the work throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

public sealed class ViewOnlyAclLift(IViewOnlyAcl acl) : IViewOnlyAclLift
{
    /// <summary>
    /// Count is the number of acquisitions not yet released; RestoreDeny records whether the first
    /// lift succeeded.
    /// </summary>
    private sealed class LiftState
    {
        public required int Count { get; set; }
        public required bool IsDirectory { get; init; }
        public required bool RestoreDeny { get; init; }
    }

    private readonly Lock _gate = new();
    private readonly Dictionary<FileId, LiftState> _lifted = [];

    public async Task RunLiftedAsync(IReadOnlyList<ViewOnlyLiftTarget> targets, Func<Task> work)
    {
        // A file id listed twice is acquired twice and released twice, so the counts stay
        // balanced.
        foreach (ViewOnlyLiftTarget target in targets)
            Acquire(target);
        try
        {
            await work().ConfigureAwait(false);
        }
        finally
        {
            foreach (ViewOnlyLiftTarget target in targets)
                Release(target);
        }
    }

    public async Task<T> RunLiftedAsync<T>(IReadOnlyList<ViewOnlyLiftTarget> targets, Func<Task<T>> work)
    {
        foreach (ViewOnlyLiftTarget target in targets)
            Acquire(target);
        try
        {
            return await work().ConfigureAwait(false);
        }
        finally
        {
            foreach (ViewOnlyLiftTarget target in targets)
                Release(target);
        }
    }

    private void Acquire(ViewOnlyLiftTarget target)
    {
        using Lock.Scope _ = _gate.EnterScope();
        // For example, two overlapping runs on one file take Count from 1 to 2. The first release
        // takes it back to 1 with no ACL change, and the second takes it to 0 and restores the
        // deny.
        if (_lifted.TryGetValue(target.FileId, out LiftState? state))
        {
            state.Count++;
            return;
        }

        // The lift happens under the gate, so only the first acquirer of an item lifts its deny.
        bool restoreDeny = acl.ApplyDeny(target.FileId, target.IsDirectory, denied: false);
        // A failed lift stores RestoreDeny false, so the deny is not reapplied on release.
        _lifted[target.FileId] = new LiftState { Count = 1, IsDirectory = target.IsDirectory, RestoreDeny = restoreDeny };
    }

    private void Release(ViewOnlyLiftTarget target)
    {
        using Lock.Scope _ = _gate.EnterScope();
        // A target with no recorded lift is ignored.
        if (!_lifted.TryGetValue(target.FileId, out LiftState? state))
            return;

        state.Count--;
        if (state.Count > 0)
            return;

        _lifted.Remove(target.FileId);
        // The ACL call is made while holding the lock, so a new Acquire of the same item cannot
        // run between the removal and the restore.
        if (state.RestoreDeny)
            acl.ApplyDeny(target.FileId, state.IsDirectory, denied: true);
    }
}
