using System;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Api.Interface;

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// Start or stop worker from moose analytics library
    /// </summary>
    public class MooseWorkerInitializer : IMooseWorkerInitializer
    {
        /// <summary>
        /// The delegate is kept in a field so it stays reachable while native code holds it; a
        /// collected delegate would fault when the worker calls back.
        /// </summary>
        private mooseworkercsharp.SendEventDelegate _callBackFunction;

        /// <summary>
        /// DI
        /// </summary>
        /// <param name="client"></param>
        public MooseWorkerInitializer(IAnalyticsClient client)
        {
            _callBackFunction = client.PostEventToMooseAnalytics;
        }

        /// <summary>
        /// Start worker.
        /// Before starting worker library will try to load dependend shared object files.
        /// </summary>
        /// <param name="databaseLocation">Location of all files related to analytics lib.</param>
        /// <param name="singleInterval">Single interval time for sending events</param>
        /// <param name="sequenceInterval">Sequence interval time for sending events, when failed to sending by single interval</param>
        /// <returns></returns>
        public WorkerResult StartWorker(
            string databaseLocation,
            uint singleInterval, 
            uint sequenceInterval)
        {
            // Loading happens before moose_start, so the worker can start without Init having run
            // first.
            MooseLibraryLoader.LoadDlls();
            var result = mooseworkercsharp.moose_start(
                databaseLocation, 
                "0.19.0",
                singleInterval,
                sequenceInterval,
                _callBackFunction);
            // The raw code is parsed only here, so an undefined value surfaces as
            // WorkerResult.Unknown.
            return ResultHelper.ParseWorkerResult(result);
        }

        /// <summary>
        /// Stop worker.
        /// </summary>
        /// <param name="unloadDlls"></param>
        /// <returns></returns>
        public WorkerResult StopWorker(bool unloadDlls)
        {
            // moose_stop runs before any unload, since calling into an unloaded library would
            // fail.
            var result = mooseworkercsharp.moose_stop();
            if(unloadDlls)
            {
                MooseLibraryLoader.UnloadDlls();
            }

            // Unlike DeInit, parsing happens after the unload, which is safe because the uint
            // result is already in hand.
            return ResultHelper.ParseWorkerResult(result);
        }
    }
}
