/*
 * The confirmation step of the cloud share wizard, built on CloudShareProgressViewModel. Confirm
 * marks progress active and runs the inherited Share upload. Close cancels a running upload and
 * requests the wizard close, and the success message cancels the token source once the handler
 * reports the upload finished. Integration is taken from InitializeCloudShareMessage for the view.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.CloudIntegration.Enums;
using EvriLix.CloudIntegration.Models;
using EvriLix.CloudShareWizard.Handlers;
using EvriLix.CloudShareWizard.Messages;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.SystemBase.Utils;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;

namespace EvriLix.CloudShareWizard.ViewModels
{
    [AppScope]
    public class CloudShareConfirmViewModel
        : CloudShareProgressViewModel,
        IHandle<ShowCloudShareSuccessScreenMessage>,
        IHandle<InitializeCloudShareMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly CloudShareHandler _cloudShareHandler;
   
        private IntegrationsEnum _integration;
  
        public IntegrationsEnum Integration
        {
            get => _integration;
            set
            {
                Set(ref _integration, value);
            }
        }

        public CloudShareConfirmViewModel(IEventAggregator eventAggregator,
            IMessageDialogService messageDialogService,
            CloudShareHandler cloudShareHandler)
            : base(cloudShareHandler, messageDialogService, eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _cloudShareHandler = cloudShareHandler;
        }

        /// <summary>
        /// Being async void, it gives callers no task, so IsProgressActive is the only sign an
        /// upload is running; Share catches its own exceptions.
        /// </summary>
        public async void Confirm()
        {
            IsProgressActive = true;

            await Share();
        }

        /// <summary>
        /// The cancel analytics event fires only while an upload is active, but the close request
        /// is always sent.
        /// </summary>
        public void Close()
        {
            if (IsProgressActive)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.SharingCloudCanceled, _cloudShareHandler.GetIntegrationType());
                CancelToken();
            }

            _eventAggregator.PublishOnUIThread(new CloseCloudShareWizardRequestMessage());
        }

        public Task HandleAsync(ShowCloudShareSuccessScreenMessage message, CancellationToken cancellationToken)
        {
            // Cancelling after success sets IsProgressActive to false, so a later Close is not
            // counted as a cancellation.
            CancelToken();
            return Task.CompletedTask;
        }

        public Task HandleAsync(InitializeCloudShareMessage message, CancellationToken cancellationToken)
        {
            Integration = message.Integration;
            return Task.CompletedTask;
        }
    }
}
