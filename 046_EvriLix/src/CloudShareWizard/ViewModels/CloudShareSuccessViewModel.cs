/*
 * Final wizard screen showing the share link. It records the integration from
 * InitializeCloudShareMessage and the URL from ShowCloudShareSuccessScreenMessage, each through
 * Set so bound views are notified. CopyLink logs an analytics event, puts the link on the
 * clipboard and raises LinkCopied. Activation and Close reset that flag, so the copied state never
 * carries into a later showing. Close publishes CloseCloudShareWizardRequestMessage, which the
 * container turns into CloseWizard.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Application.Utils;
using EvriLix.CloudIntegration.Enums;
using EvriLix.CloudShareWizard.Handlers;
using EvriLix.CloudShareWizard.Messages;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Extensions;
using EvriLix.SystemBase.Utils;
using System.Windows;

namespace EvriLix.CloudShareWizard.ViewModels
{
    [AppScope(Scope.Request)]
    public class CloudShareSuccessViewModel : Screen,
        IHandle<InitializeCloudShareMessage>,
        IHandle<ShowCloudShareSuccessScreenMessage>
    {
        #region Private fields

        private readonly IEventAggregator _eventAggregator;
        private readonly CloudShareHandler _cloudShareHandler;
        private IntegrationsEnum _integration;
        private string _sharedLink;
        /// <summary>
        /// True only between CopyLink and the next activation or Close.
        /// </summary>
        private bool _linkCopied;

        #endregion

        #region Public properties

        public IntegrationsEnum Integration
        {
            get => _integration;
            // Caliburn's Set assigns and raises PropertyChanged only when the new value differs
            // from the current one.
            set => Set(ref _integration, value);
        }

        public bool LinkCopied
        {
            get => _linkCopied;
            set => Set(ref _linkCopied, value);
        }

        public string SharedLink
        {
            get => _sharedLink;
            set => Set(ref _sharedLink, value);
        }

        #endregion

        #region Constructor

        public CloudShareSuccessViewModel(
            IEventAggregator eventAggregator,
            CloudShareHandler cloudShareHandler)
        {
            _eventAggregator = eventAggregator;
            _cloudShareHandler = cloudShareHandler;
        }

        #endregion

        #region Protected methods

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // The reset runs after base activation, so a reopened screen shows the link as not yet
            // copied.
            LinkCopied = false;
        }

        #endregion

        #region Public methods

        public void CopyLink()
        {
            // The analytics label comes from the handler's integration type, not from the
            // Integration property of this screen.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudStorageIntegration, AnalyticsAction.SharedCopyLinkSelected, _cloudShareHandler.GetIntegrationType());
            // SetDataObject without the copy flag does not keep the link on the clipboard after
            // the application exits.
            Clipboard.SetDataObject(SharedLink);
            LinkCopied = true;
        }

        public void Close()
        {
            LinkCopied = false;
            // The flag is cleared before closing; the container receives this message and runs
            // CloseWizard.
            _eventAggregator.PublishOnUIThread(new CloseCloudShareWizardRequestMessage());
        }

        public Task HandleAsync(InitializeCloudShareMessage message, CancellationToken cancellationToken)
        {
            Integration = message.Integration;
            return Task.CompletedTask;
        }

        public Task HandleAsync(ShowCloudShareSuccessScreenMessage message, CancellationToken cancellationToken)
        {
            SharedLink = message.ShareUrl;
            return Task.CompletedTask;
        }

        #endregion
    }
}
