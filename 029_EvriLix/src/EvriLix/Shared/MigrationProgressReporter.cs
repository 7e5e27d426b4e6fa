using R3;

namespace EvriLix.Shared;

/// <summary>
/// Monotonic migration progress in 0-1. The remote half contributes 0-0.5;
/// the local half always gets a real share (0.5-1, or 0-1 when no remote
/// phase ran) via the Move/Convert milestone fractions. Only
/// <see cref="Complete"/> reaches 1.0.
/// </summary>
internal class MigrationProgressReporter
{
    /// <summary>
    /// The local range splits 20% to moving and 80% to conversion; with a remote phase, move
    /// fraction 1 gives 0.5 + 0.5 * 0.2 = 0.6.
    /// </summary>
    private const double MoveItemsShareOfLocal = 0.2;
    private const double ConvertPlaceholdersShareOfLocal = 0.8;

    private readonly BehaviorSubject<double> _progress = new(0);
    private double _localBase;
    private double _localRange = 1.0;

    public Observable<double> Progress => _progress;

    public void Reset() => SetClamped(0.0);

    /// <summary>Remote progress is a fraction (0-1) of the remote half.</summary>
    public void ReportRemoteProgress(double remoteFraction) =>
        SetClamped(Math.Clamp(remoteFraction, 0.0, 1.0) * 0.5);

    public void EnterLocalPhase(bool followsRemote)
    {
        // Local progress starts at 0.5 after a remote phase, or at 0 when only local work runs, so
        // it always covers the rest of the range.
        _localBase = followsRemote ? 0.5 : 0.0;
        _localRange = 1.0 - _localBase;
        SetClamped(_localBase);
    }

    public void ReportMoveProgress(double moveFraction) =>
        ReportLocal(MoveItemsShareOfLocal * Math.Clamp(moveFraction, 0.0, 1.0));

    public void ReportConvertProgress(double convertFraction) =>
        ReportLocal(MoveItemsShareOfLocal + (ConvertPlaceholdersShareOfLocal * Math.Clamp(convertFraction, 0.0, 1.0)));

    /// <summary>Call once local migration has fully finished.</summary>
    public void Complete() => SetClamped(1.0);

    private void ReportLocal(double localFraction) =>
        SetClamped(Math.Min(_localBase + (_localRange * Math.Clamp(localFraction, 0.0, 1.0)), 0.99));

    private void SetClamped(double value) => _progress.OnNext(Math.Clamp(value, 0.0, 1.0));
}
