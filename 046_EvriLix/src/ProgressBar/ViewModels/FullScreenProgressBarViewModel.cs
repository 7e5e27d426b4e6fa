/*
 * Drives a full-screen progress display for file-system operations, taking bar state and
 * percentage text from ProgressBarScreen. Run hands the caller's task the current cancellation
 * token and CalculatePercentageAsync as a progress callback, which reads each reported value as a
 * share of 100. The operation's own callbacks report raw counts instead. OperationProgressUpdated
 * checks the token first and, once cancellation is requested, raises the cancelled event and tells
 * the operation to stop. Run disposes the token source when the task ends, so Reset must create a
 * new one before Token is read again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Enums;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.ProgressBar.ViewModels
{
    [AppScope(Scope.Singleton, false, AppUsing.UI)]
    public class FullScreenProgressBarViewModel : ProgressBarScreen, IProgressHandlerViewModel
    {
        private const int PROGRESS_MAX_VALUE = 100;

        private string _progressMessage = Data.Languages.Strings.Preparing;
        public string ProgressMessage
        {
            get => _progressMessage;
            set => Set(ref _progressMessage, value);
        }

        private CancellationTokenSource _token;
        public CancellationToken Token => _token.Token;

        public FullScreenProgressBarViewModel()
        {
            Reset();
            // Set after Reset so the longer "% done" wording replaces the base format for this
            // screen.
            PercentageFormat = "{0:f0} % done";
        }

        public sealed override void Reset()
        {
            base.Reset();
            ProgressMessage = string.Empty;
            // A fresh source on each reset lets a later operation be cancelled independently of
            // the previous one.
            _token = new CancellationTokenSource();
        }

        public async Task CalculatePercentageAsync(double val)
        {
            // Background thread
            await Task.Run(() =>
            {
                // The fixed maximum of 100 means val is taken as a percentage; for example, val
                // 42.4 shows "42 % done".
                UpdateProgress(val, PROGRESS_MAX_VALUE);
            }, Token);
        }

        internal async Task Run(Func<CancellationToken, Func<double, Task>, Task> task)
        {
            // The using block disposes the current token source whether the task completes or
            // throws.
            using (var cts = _token)
            {
                await task(cts.Token, CalculatePercentageAsync);
            }
        }

        public void OperationStatusChanged(FileSystemOperationStatus status)
        {
            // Only CalculationStarted switches to an indeterminate bar with the calculating text;
            // any other status clears the text until the next progress update fills it.
            if (status == FileSystemOperationStatus.CalculationStarted)
            {
                IsIndeterminate = true;
                Percentage = Data.Languages.Strings.Calculating;
            }
            else
            {
                IsIndeterminate = false;
                Percentage = string.Empty;
            }
        }

        public ProgressUpdateResult OperationProgressUpdated(ulong progress, ulong progressTotal)
        {
            // Checking cancellation before updating leaves the bar at its last value and passes
            // the progress reached to ProgressCancelled listeners.
            if (Token.IsCancellationRequested)
            {
                OnProgressCancelled(progress);
                return ProgressUpdateResult.Cancel;
            }

            UpdateProgress(progress, progressTotal);

            return ProgressUpdateResult.Continue;
        }

        /// <summary>
        /// The remaining handler callbacks do nothing here; this screen reacts only to status
        /// changes and progress counts.
        /// </summary>
        public void ItemDiscovered(Data.Models.FileOperationDiscoveredFile file)
        {
        }

        public void DiscoveryCompleted(Data.Models.FileOperationDiscoveredFile[] discoveredItems)
        {
        }

        public void OperationStatusChanged(FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus)
        {
        }

        public void ItemCompleted(Data.Models.FileOperationCompletedFile file)
        {
        }

        public Task OperationCompleted(Data.Models.FileOperationResult result)
        {
            return Task.CompletedTask;
        }
    }
}
