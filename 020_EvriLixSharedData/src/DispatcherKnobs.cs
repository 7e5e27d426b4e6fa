/*
 * Immutable snapshot of a pause flag plus in-flight, cap and queued counts for reconciliation,
 * remote and download work; reconciliation also has a separate limit. Every property is required,
 * so each object initializer must set all eleven.
 */
namespace EvriLix.Shared.Data;

public sealed record DispatcherKnobs {
    public required bool IsPaused {
        get; init;
    }

    public required int ReconciliationInFlight {
        get; init;
    }

    public required int ReconciliationLimit {
        get; init;
    }

    public required int ReconciliationCap {
        get; init;
    }

    public required int ReconciliationQueued {
        get; init;
    }

    public required int RemoteInFlight {
        get; init;
    }

    public required int RemoteCap {
        get; init;
    }

    public required int RemoteQueued {
        get; init;
    }

    public required int DownloadInFlight {
        get; init;
    }

    public required int DownloadCap {
        get; init;
    }

    public required int DownloadQueued {
        get; init;
    }

    /// <summary>
    /// Shared, unpaused, all-zero instance; since the properties are init-only, variants come from
    /// with-expressions.
    /// </summary>
    public static DispatcherKnobs None { get; } = new() {
        IsPaused = false,
        ReconciliationInFlight = 0,
        ReconciliationLimit = 0,
        ReconciliationCap = 0,
        ReconciliationQueued = 0,
        RemoteInFlight = 0,
        RemoteCap = 0,
        RemoteQueued = 0,
        DownloadInFlight = 0,
        DownloadCap = 0,
        DownloadQueued = 0,
    };

    /// <summary>
    /// Example: reconciliation 2 in flight, limit 4, cap 8, queued 1 gives "reconcile 2/4 of 8
    /// queued 1 | remote …". " | PAUSED" is appended only when IsPaused is true.
    /// </summary>
    public override string ToString() =>
        $"reconcile {ReconciliationInFlight}/{ReconciliationLimit} of {ReconciliationCap} " +
        $"queued {ReconciliationQueued} | " +
        $"remote {RemoteInFlight}/{RemoteCap} queued {RemoteQueued} | " +
        $"download {DownloadInFlight}/{DownloadCap} queued {DownloadQueued}" +
        (IsPaused ? " | PAUSED" : string.Empty);
}
