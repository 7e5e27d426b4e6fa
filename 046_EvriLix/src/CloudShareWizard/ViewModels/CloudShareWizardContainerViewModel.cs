/*
 * Conducts the three wizard screens, success, confirm and authentication wait, keeping one active
 * and switching among them as messages arrive. InitializeCloudShareMessage runs Initialize, which
 * announces the integration type and asks CloudShareHandler whether its token is valid. A valid
 * token activates the confirm screen; otherwise the authentication wait screen comes up. Errors
 * are logged and shown in a dialog. The confirm and success messages activate their screens and
 * log analytics. Close and CloseCloudShareWizardRequestMessage both go through CloseWizard, which
 * closes the screens and publishes CloseDialogWindowMessage.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.Application.Utils;
using EvriLix.CloudIntegration.Enums;
using EvriLix.CloudShareWizard.Handlers;
using EvriLix.CloudShareWizard.Messages;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.LockerDialog.Messages;
using EvriLix.Core.Extensions;
using EvriLix.SystemBase.Utils;
using System;

namespace EvriLix.CloudShareWizard.ViewModels
{
    [AppScope(Scope.Request)]
    public class CloudShareWizardContainerViewModel : Conductor<Screen>.Collection.OneActive,
        IHandle<ShowCloudShareSuccessScreenMessage>,
        IHandle<CloseCloudShareWizardRequestMessage>,
        IHandle<InitializeCloudShareMessage>,
        IHandle<ShowCloudShareConfirmMessage>
    {
        #region Private_Fields

        private readonly CloudShareSuccessViewModel _cloudShareSuccessViewModel;
        private readonly CloudShareConfirmViewModel _cloudShareConfirmViewModel;
        private readonly CloudShareAuthenticationWaitViewModel _cloudShareAuthenticationWaitViewModel;
        private readonly CloudShareHandler _cloudShareHandler;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The logger comes from the static initializer when the object is built, not through the
        /// constructor.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        #endregion

        #region Constructor

		public CloudShareWizardContainerViewModel(
			CloudShareSuccessViewModel cloudShareSuccessViewModel,
			CloudShareConfirmViewModel cloudShareConfirmViewModel,
			CloudShareAuthenticationWaitViewModel cloudShareAuthenticationWaitViewModel,
			CloudShareHandler cloudShareHandler,
			IMessageDialogService messageDialogService,
			IEventAggregator eventAggregator)
        {
			 _cloudShareHandler = cloudShareHandler;

            _cloudShareSuccessViewModel = cloudShareSuccessViewModel;
            _cloudShareConfirmViewModel = cloudShareConfirmViewModel;
            _cloudShareAuthenticationWaitViewModel = cloudShareAuthenticationWaitViewModel;
            // All three screens are registered up front, so ActivateItemAsync only switches among
            // these same instances.
            Items.AddRange(new Screen[] { _cloudShareSuccessViewModel, _cloudShareConfirmViewModel, _cloudShareAuthenticationWaitViewModel });

            _messageDialogService = messageDialogService;
            _eventAggregator = eventAggregator;
        }
        #endregion

        #region Private_Methods
        /// <summary>
        /// Being async void, this lets its caller return before the token check ends; every
        /// exception raised inside is handled only by the catch below.
        /// </summary>
        private async void Initialize(IntegrationsEnum integration)
        {
            try
            {
                // Any other integration value publishes no type message but still goes through the
                // token check.
                switch (integration)
                {
                    case IntegrationsEnum.Dropbox:
                        _eventAggregator.PublishOnUIThread(new CloudShareIntegrationTypeMessage(IntegrationsEnum.Dropbox));
                        break;
                    case IntegrationsEnum.GoogleDrive:
                        _eventAggregator.PublishOnUIThread(new CloudShareIntegrationTypeMessage(IntegrationsEnum.GoogleDrive));
                        break;
                }

                // The token is fetched first and then validated; neither call receives the
                // integration argument, so both rely on the handler's own state.
                var isTokenValid = await _cloudShareHandler.IsTokenValid(await _cloudShareHandler.GetIntegrationToken());
                if (isTokenValid)
                {
                    // Unlike the message handlers, which use the handler's GetIntegrationType,
                    // this uses the integration argument's display name.
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudStorageIntegration, AnalyticsAction.SharedLinkedFetch, integration.ToDisplayName());
                    await ActivateItemAsync(_cloudShareConfirmViewModel);
                }
                else
                {
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudStorageIntegration, AnalyticsAction.SharedNotLinkedFetch, integration.ToDisplayName());
                    await ActivateItemAsync(_cloudShareAuthenticationWaitViewModel);
                }
            }
            catch (Exception e)
            {
                // After a failure the active screen is left as it was; the user sees only the
                // exception message.
                _logger.Error($"Could not start sharing via {integration.ToDisplayName()}", e, Logging.Enums.MelranexLoggerScope.ServiceError);
                _messageDialogService.ShowErrorMessage(e.Message);
            }
        }
        #endregion

        #region Public_Methods
        /// <summary>
        /// Close and CloseWizard are virtual, so a subclass can change how the wizard shuts down.
        /// </summary>
        public virtual void Close()
        {
            CloseWizard();
        }

        public virtual void CloseWizard()
        {
            // Neither close call is awaited, so the steps that follow run without waiting for them
            // to finish.
            ActiveItem?.TryCloseAsync();

            TryCloseAsync();

            // Any screen that is still active after the close attempts is deactivated and closed
            // explicitly.
            if (ActiveItem != null)
            {
                DeactivateItemAsync(ActiveItem, true);
            }

            // Published last, so the hosting dialog window closes after the screens have been told
            // to close.
            _eventAggregator.PublishOnUIThread(new CloseDialogWindowMessage());
        }

        public Task HandleAsync(ShowCloudShareSuccessScreenMessage message, CancellationToken cancellationToken)
        {
            // Activation is not awaited; the success analytics event fires right after, without
            // waiting for the screen switch.
            ActivateItemAsync(_cloudShareSuccessViewModel, cancellationToken);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudStorageIntegration, AnalyticsAction.SharedSuccess, _cloudShareHandler.GetIntegrationType());
            return Task.CompletedTask;
        }

        public Task HandleAsync(CloseCloudShareWizardRequestMessage message, CancellationToken cancellationToken)
        {
            CloseWizard();
            return Task.CompletedTask;
        }

        public Task HandleAsync(InitializeCloudShareMessage message, CancellationToken cancellationToken)
        {
            // Initialize is async void, so this handler returns a completed task while the token
            // check is still running.
            Initialize(message.Integration);
            return Task.CompletedTask;
        }

        public Task HandleAsync(ShowCloudShareConfirmMessage message, CancellationToken cancellationToken)
        {
            // Logs the same SharedLinkedFetch action as the valid-token path in Initialize,
            // labelled with the handler's integration type.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudStorageIntegration, AnalyticsAction.SharedLinkedFetch, _cloudShareHandler.GetIntegrationType());
            ActivateItemAsync(_cloudShareConfirmViewModel, cancellationToken);
            return Task.CompletedTask;
        }
        #endregion
    }
}
