/*
 * Receives deep-link notifications over gRPC and republishes each one on the UI thread through the
 * event aggregator. A failure carries its error text in a UserAuthenticationErrorMessage. An
 * incoming authentication request becomes a BringToFrontAfterLoginMessage.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts.DeepLink;

namespace EvriLix.AuthenticationUI.Services.DeepLink
{
    [GrpcService]
    public class DeepLinkClientGrpcService : IDeepLinkClientGrpcService
    {
        private readonly IEventAggregator _eventAggregator;

        public DeepLinkClientGrpcService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public Task NotifyDeepLinkFailure(string errorMessage)
        {
            // The returned task is the publish task itself, so any publish failure surfaces to the
            // gRPC caller.
            return _eventAggregator.PublishOnUIThreadAsync(new UserAuthenticationErrorMessage(errorMessage));
        }

        public Task AuthenticationRequestReceivedWithDeepLink()
        {
            return _eventAggregator.PublishOnUIThreadAsync(new BringToFrontAfterLoginMessage());
        }
    }
}
