/*
 * Turns exceptions logged at warning, error, info or unhandled severity into notifications through
 * the client core, throttling handled errors per exception type. Every call funnels into Notify.
 * ConsumeThrottle decides whether to send at all. Aggregate wrappers are then unwrapped, and the
 * callsite and suppressed-occurrence count are written into the exception's Data, where report
 * processors read them. Throttle state lives in one dictionary shared across threads under _lock.
 * Init asks the excluded-classes manager to gather its list; StopDelivery and FlushReports pass
 * straight through to the core.
 */
using System;
using System.Collections.Generic;
using Bugsnag;
using Bugsnag.Payload;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using Payload = Bugsnag.Payload;
using Exception = System.Exception;

namespace EvriLix.Logging;

// Uses Bugsnag library insted of NLog's Bugsnag for more flexibility
class BugsnagErrorLogger : IBugsnagErrorLogger
{
    private readonly IBugsnagExcludedClassesManager _excludedClassesManager;
    private readonly IBugsnagClientCore _clientCore;
    private readonly TimeProvider _timeProvider;

    private readonly object _lock = new();
    /// <summary>
    /// Keyed by exception type FullName. Entries are overwritten but never removed, so the
    /// dictionary holds one entry per distinct handled exception type seen.
    /// </summary>
    private readonly Dictionary<string, ThrottleState> _throttle = [];
    /// <summary>
    /// The window is measured from the last send of a type, not from its last occurrence.
    /// </summary>
    private readonly TimeSpan _throttlingTime = TimeSpan.FromMinutes(15);

    public BugsnagErrorLogger(
        IBugsnagExcludedClassesManager excludedClassesManager,
        IBugsnagClientCore clientCore,
        ITimeProvidersSource timeProviderSource)
    {
        _excludedClassesManager = excludedClassesManager;
        _clientCore = clientCore;
        _timeProvider = timeProviderSource.Default;
    }

    public void Init()
    {
        _excludedClassesManager.RetrieveBugsnagExcludedClasses();
    }

    public bool StopDelivery()
    {
        return _clientCore.StopDelivery();
    }

    public bool FlushReports(TimeSpan timeout)
    {
        return _clientCore.FlushReports(timeout);
    }

    public void Warning(Exception ex, string callsite = null)
    {
        Notify(ex, HandledState.ForUserSpecifiedSeverity(Severity.Warning), callsite);
    }

    public void Error(Exception ex, string callsite = null)
    {
        Notify(ex, HandledState.ForUserSpecifiedSeverity(Severity.Error), callsite);
    }

    public void Info(Exception ex, string callsite = null)
    {
        Notify(ex, HandledState.ForUserSpecifiedSeverity(Severity.Info), callsite);
    }

    public void Unhandled(Exception ex, string callsite = null)
    {
        Notify(ex, HandledState.ForUnhandledException(), callsite);
    }

    private void Notify(Exception ex, HandledState handledState, string callsite)
    {
        // A null result means suppressed. Zero or more means send, with that many occurrences of
        // the same type suppressed since the previous send.
        int? skipped = ConsumeThrottle(ex, handledState);
        if (skipped == null)
        {
            return;
        }

        // Throttling has already keyed on the type seen before unwrapping, so a wrapped error is
        // throttled under the wrapper's type even though the unwrapped exception is what gets
        // sent.
        ex = ExceptionHelper.UnwrapAggregateException(ex);

        if (callsite != null)
        {
            // Data is changed on the exception object itself. ReportGrouping and
            // UpdaterStateProcessor read this ExceptionSourceType key.
            ex.Data["ExceptionSourceType"] = callsite;
        }

        if (skipped > 0)
        {
            // Stored as an int; ThrottleSkipProcessor reads it back by that exact type.
            ex.Data["ThrottledOccurrencesSkipped"] = skipped.Value;
        }

        _clientCore.NotifySafe(ex, handledState);
    }

    private int? ConsumeThrottle(Exception ex, HandledState handledState)
    {
        // This method protects us from large chunks of bunch of similar reports being sent
        // to Bugsnag in a specific scenario

        // Only throttle handled errors
        if (!handledState.Handled)
        {
            // Unhandled reports are always sent and never touch the throttle state.
            return 0;
        }

        var errorClass = ex.GetType().FullName;
        if (errorClass == null)
        {
            return 0;
        }

        lock (_lock)
        {
            var now = _timeProvider.GetLocalNow();

            if (_throttle.TryGetValue(errorClass, out var state))
            {
                // Example: a type sent at 10:00 has further occurrences at 10:05 and 10:10
                // suppressed, leaving Skipped at 2. An occurrence at exactly 10:15 is no longer
                // inside the window, so it is sent with skipped 2 and the state resets.
                if (now - state.LastSent < _throttlingTime)
                {
                    state.Skipped++;
                    // ThrottleState is a struct, so the incremented copy must be written back or
                    // the count is lost.
                    _throttle[errorClass] = state;
                    return null;
                }
            }

            // When no entry exists, state is the default value, so a type's first report is sent
            // with skipped 0.
            int skipped = state.Skipped;

            _throttle[errorClass] = new ThrottleState { LastSent = now };
            return skipped;
        }
    }

    /// <summary>
    /// A value type stored by copy in the dictionary: the last send time plus the number of
    /// occurrences suppressed since then.
    /// </summary>
    private struct ThrottleState
    {
        public DateTimeOffset LastSent;
        public int Skipped;
    }
}
