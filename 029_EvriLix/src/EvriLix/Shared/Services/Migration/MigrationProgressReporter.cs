/*
 * Maps remote and local migration work onto one 0–1 progress stream. Remote work fills the first
 * half. Local work fills the rest, with 20% for moving items and 80% for converting placeholders.
 */
using R3;

namespace EvriLix.Shared.Services.Migration;

internal class MigrationProgressReporter
{
    private const double MoveItemsShareOfLocal = 0.2;
    private const double ConvertPlaceholdersShareOfLocal = 0.8;

    private readonly BehaviorSubject<double> _progress = new BehaviorSubject<double>(0);

    private double _localBase;

    private double _localRange = 1;

    public Observable<double> Progress => _progress;

    public void Reset() => SetClamped(0);

    public void ReportRemoteProgress(double remoteFraction) => SetClamped(Math.Clamp(remoteFraction, 0, 1) * 0.5);

    public void EnterLocalPhase(bool followsRemote)
    {
        // Example: after a remote phase, base is 0.5 and range is 0.5. Convert fraction 0.5 gives
        // local 0.2+0.4=0.6, so progress is 0.5+0.5*0.6=0.8.
        _localBase = followsRemote ? 0.5 : 0;
        _localRange = 1 - _localBase;
        SetClamped(_localBase);
    }

    public void ReportMoveProgress(double moveFraction) => ReportLocal(MoveItemsShareOfLocal * Math.Clamp(moveFraction, 0, 1));

    public void ReportConvertProgress(double convertFraction) => ReportLocal(MoveItemsShareOfLocal + ConvertPlaceholdersShareOfLocal * Math.Clamp(convertFraction, 0, 1));

    public void Complete() => SetClamped(1);

    /// <summary>
    /// Local progress is capped at 0.99, so only Complete reports 1.
    /// </summary>
    private void ReportLocal(double localFraction) => SetClamped(Math.Min(_localBase + _localRange * Math.Clamp(localFraction, 0, 1), 0.99));

    private void SetClamped(double value) => _progress.OnNext(Math.Clamp(value, 0, 1));
}
