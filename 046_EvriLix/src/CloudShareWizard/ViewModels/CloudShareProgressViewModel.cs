/*
 * Runs a locker upload through CloudShareHandler and turns its progress reports into bindable bar,
 * message and percentage values. The container arrives earlier through ContainerToShareMessage and
 * must be set before Share runs. Share owns a CancellationTokenSource for the length of one
 * upload. CancelToken, called on user close, on reported errors and on success, cancels it and
 * clears IsProgressActive. Progress reports are increments added to the bar, not absolute values.
 */
using System;
using System.Threading;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.CloudIntegration.Models;
using EvriLix.CloudShareWizard.Handlers;
using EvriLix.CloudShareWizard.Messages;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Core.Extensions;
using EvriLix.SystemBase.Utils;
using System.Threading.Tasks;
using System.Windows;

namespace EvriLix.CloudShareWizard.ViewModels
{
    [AppScope]
    public class CloudShareProgressViewModel :
        Screen,
        IHandle<CloudShareProgressChangeMessage>,
        IHandle<ContainerToShareMessage>
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        /// <summary>
        /// Created and disposed by Share for each upload; after Share ends the field still refers
        /// to the disposed source, and CancelToken's catch absorbs whatever Cancel throws then.
        /// </summary>
        private CancellationTokenSource _cts;
        private CancellationToken _token;

        private readonly CloudShareHandler _cloudShareHandler;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IEventAggregator _eventAggregator;

        private const string DefaultBeginMessage = "Preparing for upload...";
        private string _progressMessage = string.Empty;
        private double _progressBarValue;
        private double _maxValue = 100;
        private ILockerContainer _lockerContainer;
        private string _percentage;
        private bool _isProgressActive;

        public bool IsProgressActive
        {
            get => _isProgressActive;
            set
            {
                Set(ref _isProgressActive, value);
            }

        }
        public string ProgressMessage
        {
            get => _progressMessage;
            set
            {
                Set(ref _progressMessage, value);
            }
        }

        public double ProgressBarValue
        {
            get => _progressBarValue;

            set
            {
                Set(ref _progressBarValue, value);
                // The percentage text follows the value rounded to a whole number, so 37.6 shows
                // as "38 % done".
                Percentage = $"{value:f0} % done";
            }
        }

        public double MaxValue
        {
            get => _maxValue;

            set
            {
                Set(ref _maxValue, value);
            }
        }

        public string Percentage
        {
            get => _percentage;

            set
            {
                Set(ref _percentage, value);
            }
        }

        public CloudShareProgressViewModel(CloudShareHandler cloudShareHandler, IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator)
        {
            _cloudShareHandler = cloudShareHandler;
            _messageDialogService = messageDialogService;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Resets the bar and message, then uploads with a fresh token source. Cancellation ends
        /// quietly, and any other exception is logged and shown. IsProgressActive is not reset
        /// here, only by CancelToken.
        /// </summary>
        public async Task Share()
        {
            ProgressBarValue = 0;
            ProgressMessage = DefaultBeginMessage;

            AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.SharingCloudUploadStarted, _cloudShareHandler.GetIntegrationType());

            try
            {
                using (_cts = new CancellationTokenSource())
                {
                    _token = _cts.Token;
                    await _cloudShareHandler.UploadCurrentLocker(_token, _lockerContainer);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _logger.Error("Cloud share failed: ", e, MelranexLoggerScope.Appwide);
                _messageDialogService.ShowErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// Both error and log messages are logged, but only errors show a dialog (a warning or an
        /// error, by flag), request the wizard close and cancel the upload. Other messages add
        /// their ProgressPercent to the bar, capped at MaxValue: at 90 with 15 added, the bar
        /// becomes 100, not 105.
        /// </summary>
        private void OnProgressChanged(ProgressMessage message)
        {
            if (message.IsError || message.IsLog)
            {
                _logger.Error("Upload to cloud failed: " + message.Message);

                if (message.IsError)
                {
                    if (message.IsWarningMessageBow)
                    {
                        _messageDialogService.ShowWarningMessage(message.Message);
                    }
                    else
                    {
                        _messageDialogService.ShowErrorMessage(message.Message);
                    }
                    _eventAggregator.PublishOnUIThread(new CloseCloudShareWizardRequestMessage());
                    CancelToken();
                }
            }
            else
            {
                var newProgressBarPercent = ProgressBarValue + message.ProgressPercent;
                if (newProgressBarPercent > MaxValue)
                {
                    ProgressBarValue = MaxValue;
                }
                else
                {
                    ProgressBarValue = newProgressBarPercent;
                }

                ProgressMessage = message.Message;
            }
        }

        public void CancelToken()
        {
            // Cleared before cancelling, so the flag is false even if Cancel throws; before any
            // upload _cts is null and nothing is cancelled.
            IsProgressActive = false;
            try
            {
                _cts?.Cancel();
            }
            catch (Exception)
            {
            }
        }

        public Task HandleAsync(CloudShareProgressChangeMessage message, CancellationToken cancellationToken)
        {
            OnProgressChanged(message.Message);
            return Task.CompletedTask;
        }

        public Task HandleAsync(ContainerToShareMessage message, CancellationToken cancellationToken)
        {
            // UploadCurrentLocker reads this container's path and name, so this message must
            // arrive before Share runs.
            _lockerContainer = message.Container;
            return Task.CompletedTask;
        }
    }
}
