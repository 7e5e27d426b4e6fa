/*
 * Singleton progress dialog that implements the file-operation progress callbacks. While files are
 * being counted it shows an indeterminate "calculating" state with a throttled file count; once
 * OperationProgressUpdated reports progress it shows a determinate bar. Close cancels a shared
 * cancellation source, and the next progress update then raises ProgressCancelled and answers
 * Aborted. Because Close also disposes that source and only Reset creates a fresh one, Reset must
 * run before the dialog serves another operation. Closing also publishes ProgressBarDialogClosed,
 * which ProgressBarViewModel handles by closing itself.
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
using EvriLix.SystemBase.Utils;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.ProgressBar.ViewModels
{
    using ProgressBar.Messages;

    [AppScope(Scope.Singleton, appUsing: AppUsing.Client)]
    public class ProgressBarDialogViewModel : Abstract.ProgressBarScreen, IProgressHandlerViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        private string _progressMessage = Strings.Preparing;
        /// <summary>
        /// Caps the discovery label at roughly three refreshes per second.
        /// </summary>
        private const int DISCOVERY_UPDATE_INTERVAL_MS = 333;
        /// <summary>
        /// MinValue makes the first discovered file refresh the label at once.
        /// </summary>
        private DateTime _lastCheckUpdate = DateTime.MinValue;
        private FileSystemOperationStatus _opStatus;
        private ulong _numFiles;
        private ImageSource _icon;
        private CancellationTokenSource _cts;

        public ProgressBarDialogViewModel(IDialogService dialogService, IEventAggregator eventAggregator) : base(dialogService)
        {
            Reset();
            // Set after Reset, whose Percentage is plain preparing text rather than a formatted
            // number.
            PercentageFormat = Strings.ProgressBar_Progress_Percentage;
            _eventAggregator = eventAggregator;
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set
            {
                Set(ref _progressMessage, value);
                // Mirrors the message into DisplayName, the screen's title.
                DisplayName = ProgressMessage;
            }
        }

        public ImageSource Icon
        {
            get => _icon;
            set => Set(ref _icon, value);
        }

        public CancellationToken Token => _cts.Token;

        public override DialogType DialogType => DialogType.ProgressBarDialogView;

        /// <summary>
        /// Sealed because the constructor calls it, and a subclass override would otherwise run
        /// before that subclass's own constructor.
        /// </summary>
        public override sealed void Reset()
        {
            base.Reset();
            ProgressMessage = string.Empty;
            _cts = new CancellationTokenSource();
        }

        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            try
            {
                // Published before the source is cancelled, so listening dialogs close along with
                // this one.
                await _eventAggregator.PublishOnUIThreadAsync(new ProgressBarDialogClosed());

                IsIndeterminate = false;
                _cts?.Cancel();
                // A second Close reaches an already disposed source; the exception is swallowed
                // and base.Close still runs.
                _cts?.Dispose();
            }
            catch (Exception)
            {
                //File operation might have been cancelled. Ignore any related exceptions.
            }

            await base.Close(dialogResult);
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
                // _opStatus still holds the previous status here. Leaving CalculationStarted keeps
                // the final file count on the label, and any other change blanks it; the field is
                // updated only afterwards.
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
                OnProgressCancelled(progress);
                // The caller stops the operation on Aborted; the progress reached went out through
                // ProgressCancelled.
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

        public async Task OperationCompleted(FileOperationResult result)
        {
            // Closing cancels and disposes the source, so the next operation needs Reset first.
            await Close();
        }
    }
}
