/*
 * Backs the screen shown while the user authorizes a cloud account. It keeps the integration named
 * by InitializeCloudShareMessage for the view, starts authorization through the shared
 * CloudShareHandler, and requests the wizard close.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriLix.CloudIntegration.Enums;
using EvriLix.CloudIntegration.Models;
using EvriLix.CloudShareWizard.Handlers;
using EvriLix.CloudShareWizard.Messages;
using EvriLix.Application.Abstract;
using EvriLix.CloudIntegration.Integrations.Contracts;
using EvriLix.SystemBase.Utils;
using System.Windows;
using EvriLix.Logging;
using EvriLix.Shell.Messages;
using EvriLix.Logging.Interfaces;

namespace EvriLix.CloudShareWizard.ViewModels
{
    [AppScope]
    public class CloudShareAuthenticationWaitViewModel :
        Screen,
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

        public CloudShareAuthenticationWaitViewModel(CloudShareHandler cloudShareHandler, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _cloudShareHandler = cloudShareHandler;
        }

        public void AuthenticateWithDropbox()
        {
            // GetNewIntegrationToken acts on the integration the handler selected last, not on
            // Integration here. Its task is not awaited, so failures are reported only by the
            // handler's own catch.
            _cloudShareHandler.GetNewIntegrationToken();
        }

        public void Close()
        {
            // Only publishes a close request; nothing is cancelled here.
            _eventAggregator.PublishOnUIThread(new CloseCloudShareWizardRequestMessage());
        }

        public Task HandleAsync(InitializeCloudShareMessage message, CancellationToken cancellationToken)
        {
            Integration = message.Integration;
            return Task.CompletedTask;
        }
    }
}
