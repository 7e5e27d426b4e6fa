/*
 * Contract to start a worker on a database path with two uint intervals, and to stop it.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces
{
    public interface IMooseWorkerInitializer
    {
        WorkerResult StartWorker(
            string databaseLocation,
            uint singleInterval,
            uint sequenceInterval
        );

        WorkerResult StopWorker(bool unloadDlls);
    }
}
