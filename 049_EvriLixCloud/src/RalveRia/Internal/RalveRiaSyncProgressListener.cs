/*
 * Receives progress reports, turns each into a per-file status unit and passes it, together with
 * the locker id and an overall progress value, to the callback supplied at construction. The
 * constructor creates a ProgressListener proxy wrapping this instance, which
 * GetProgressListenerProxy exposes. Completion reports are forced to 100 percent and Done.
 * Disposing explicitly releases the proxy, while finalization leaves it alone.
 */
using System;
using System.Runtime.CompilerServices;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Data;

namespace EvriLix.Cloud.RalveRia.Internal
{
    internal class RalveRiaSyncProgressListener : IProgressListener, IDisposable
    {
        /// <summary>
        /// Written into every completion report, replacing whatever percent the report carried.
        /// </summary>
        private const double COMPLETED_PERCENT = 100;

        private readonly Guid _lockerId;
        private readonly Action<RalveRiaLockerSyncStatusReportUnit> _callback;
        private readonly ProgressListener _proxy;

        private int _totalProgress;

        public RalveRiaSyncProgressListener(Guid lockerId, Action<RalveRiaLockerSyncStatusReportUnit> callback)
        {
            Guard.NotNull(callback, nameof(callback));

            _lockerId = lockerId;
            _callback = callback;
            // The proxy is built around this instance and is released only through Dispose(true).
            _proxy = new ProgressListener(this);
        }

        ~RalveRiaSyncProgressListener()
        {
            Dispose(false);
        }

        public ProgressListener GetProgressListenerProxy()
        {
            return _proxy;
        }

        public override void OnComplete(ProgressReport progressReport)
        {
            // A null report is dropped without invoking the callback; OnReport does the same.
            if (progressReport is null)
            {
                return;
            }

            var fileProgress = ConvertProgressReport(progressReport);
            // Overwritten after conversion, so a report saying 87 percent with any action still
            // reaches the callback as 100 and Done.
            fileProgress.ProgressPercent = COMPLETED_PERCENT;
            fileProgress.ProgressStatus = CloudProgressStatus.Done;

            InvokeProgressWithFile(fileProgress);
        }

        public override void OnReport(ProgressReport progressReport)
        {
            if (progressReport is null)
            {
                return;
            }

            var fileProgress = ConvertProgressReport(progressReport);

            InvokeProgressWithFile(fileProgress);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InvokeGeneralProgress()
        {
            _callback.Run(new RalveRiaLockerSyncStatusReportUnit(
                _lockerId,
                _totalProgress
            ));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InvokeProgressWithFile(RalveRiaSyncFileStatusReportUnit updatedFile)
        {
            _callback.Run(new RalveRiaLockerSyncStatusReportUnit(
                _lockerId,
                _totalProgress,
                updatedFile
            ));
        }

        /// <summary>
        /// NodeId must be a GUID string, because Guid.Parse throws on a malformed or null value and
        /// that exception leaves OnReport or OnComplete.
        /// </summary>
        private static RalveRiaSyncFileStatusReportUnit ConvertProgressReport(ProgressReport progressReport)
        {
            return new RalveRiaSyncFileStatusReportUnit()
            {
                Path = progressReport.Path,
                NodeID = Guid.Parse(progressReport.NodeId),
                FileSize = progressReport.FileSizeBytes,
                ProgressPercent = progressReport.ProgressPercent,
                ProgressStatus = progressReport.Action.ToProgressStatus(),
            };
        }

        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path (disposing false) nothing is released, because the proxy is a
            // managed object that may already have been finalized.
            if (!disposing || _proxy is null)
            {
                return;
            }

            _proxy.Dispose();
            // Keeps the proxy reachable until its Dispose call has returned.
            GC.KeepAlive(_proxy);
        }

        public void Dispose()
        {
            Dispose(true);

            // After an explicit dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
