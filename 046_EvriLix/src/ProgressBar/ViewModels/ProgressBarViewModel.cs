/*
 * View model for a progress dialog. It starts on a 0–100 scale, switches to an indeterminate
 * "calculating" label with a throttled file count during discovery, and shows a determinate bar as
 * OperationProgressUpdated reports progress. Its cancellation source is created once with the
 * instance and is never recreated, so after Close cancels and disposes it, later updates answer
 * Aborted. It closes itself when a ProgressBarDialogClosed message arrives, stops listening once
 * deactivated, and moves completion onto the application dispatcher before closing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.ProgressBar.ViewModels.Abstract;
using EvriLix.ProgressBar.Messages;
using EvriLix.SystemBase.Extensions;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.ProgressBar.ViewModels
{
    public class ProgressBarViewModel : Abstract.ProgressBarScreen, IProgressHandlerViewModel, IManualUpdateProgressBarViewModel, IHandle<ProgressBarDialogClosed>
    {
        /// <summary>
        /// Scale used until UpdateProgress replaces MaxValue with a real total.
        /// </summary>
        private const int PROGRESS_MAX_VALUE = 100;
        private const int DISCOVERY_UPDATE_INTERVAL_MS = 333;
        private readonly IEventAggregator _eventAggregator;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Lazy defers converting the folder resource into an image until DialogIcon is first read,
        /// then reuses the result.
        /// </summary>
        private readonly Lazy<ImageSource> _icon;
        private string _title = Strings.ProcessingLockerFiles;
        /// <summary>
        /// MinValue makes the first discovered file update the label immediately.
        /// </summary>
        private DateTime _lastCheckUpdate = DateTime.MinValue;

        private FileSystemOperationStatus _opStatus;
        private ulong _numFiles;

        public ProgressBarViewModel(IEventAggregator eventAggregator, IDialogService dialogService) : base(dialogService)
        {
            _eventAggregator = eventAggregator;
            _icon = new Lazy<ImageSource>(() => Properties.Resources.Folder_36.ToImageSource());
            ProgressBarValue = 0;
            MaxValue = PROGRESS_MAX_VALUE;
        }

        public CancellationToken Token => _cts.Token;

        public ImageSource DialogIcon => _icon.Value;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public override DialogType DialogType => DialogType.ModalProgressBarDialog;

        /// <summary>
        /// Unlike ProgressBarDialogViewModel.Close this publishes nothing, so closing in response
        /// to ProgressBarDialogClosed triggers no further message.
        /// </summary>
        public override Task Close(DialogResult dialogResult = DialogResult.None)
        {
            try
            {
                IsIndeterminate = false;
                _cts?.Cancel();
                // Cancel on a source that is already disposed, as in a second Close, throws; the
                // catch swallows it and base.Close still runs.
                _cts?.Dispose();
            }
            catch (Exception)
            {
                //File operation might have been cancelled. Ignore any related exceptions.
            }

            return base.Close(dialogResult);
        }

        public void OperationStatusChanged(FileSystemOperationStatus status)
        {
            if (status == FileSystemOperationStatus.CalculationStarted)
            {
                IsIndeterminate = true;
                Percentage = Strings.Calculating;
                _numFiles = 0;
                _lastCheckUpdate = DateTime.MinValue;
            }
            else
            {
                IsIndeterminate = false;
                // Reads the previous status before it is overwritten: leaving CalculationStarted
                // keeps the final file count on the label, while any other transition blanks it.
                Percentage = _opStatus == FileSystemOperationStatus.CalculationStarted
                            ? string.Format(Strings.OperationProgressNumberFilesFoundText, _numFiles)
                            : string.Empty;
            }

            _opStatus = status;
        }

        public ProgressUpdateResult OperationProgressUpdated(ulong progress, ulong progressTotal)
        {
            if (_cts.IsCancellationRequested)
            {
                // Reports how far the operation got to ProgressCancelled subscribers, and the
                // Aborted result tells the caller to stop.
                OnProgressCancelled(progress);
                return ProgressUpdateResult.Aborted;
            }

            UpdateProgress(progress, progressTotal);
            return ProgressUpdateResult.Continue;
        }

        public void ItemDiscovered(FileOperationDiscoveredFile file)
        {
            //Only update if we are still in discovery phase (calculating total items)
            if (_opStatus != FileSystemOperationStatus.CalculationStarted)
            {
                return;
            }

            _numFiles++;
            //Throttle refreshes based on elapsed time since last update
            if ((DateTime.Now - _lastCheckUpdate).TotalMilliseconds < DISCOVERY_UPDATE_INTERVAL_MS)
            {
                return;
            }

            _lastCheckUpdate = DateTime.Now;
            Percentage = string.Format(Strings.OperationProgressNumberFilesFoundText, _numFiles);
        }

        public void DiscoveryCompleted(FileOperationDiscoveredFile[] discoveredItems)
        {
        }

        public void OperationStatusChanged(FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus)
        {
        }

        public void ItemCompleted(FileOperationCompletedFile file)
        {
        }

        public Task OperationCompleted(FileOperationResult result)
        {
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                // Close changes bound properties and the dialog, so it runs on the UI thread;
                // Invoke hands Close's task back to the caller.
                return dispatcher.Invoke(() => Close());
            }

            return Close();
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Removes this instance from the aggregator, so a deactivated dialog no longer reacts
            // to ProgressBarDialogClosed.
            _eventAggregator.Unsubscribe(this);
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public async Task HandleAsync(ProgressBarDialogClosed message, CancellationToken cancellationToken)
        {
            // Closes together with the singleton dialog, which publishes this message at the start
            // of its own Close.
            await Close();
        }
    }
}
