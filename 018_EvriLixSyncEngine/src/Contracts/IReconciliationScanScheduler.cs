/*
 * Triggers full or permission-refreshing scans and starts or stops periodic scanning.
 */
namespace EvriLix.SyncEngine.Contracts;

internal interface IReconciliationScanScheduler
{
    Task TriggerFullScan();

    Task RefreshPermissionsAndScan();

    void StartPeriodic();

    void StopPeriodic();
}
