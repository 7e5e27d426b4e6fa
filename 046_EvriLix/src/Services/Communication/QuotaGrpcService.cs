using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Services.Communication
{
    /// <summary>
    /// Class handling quota service communication between Core and UI apps using gRPC protocol.
    /// </summary>
    [InstantiateSingle]
    public class QuotaGrpcService : IQuotaGrpcService
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuotaGrpcService"/> class.
        /// </summary>
        /// <param name="eventAggregator">Manages events between viewModels.</param>
        public QuotaGrpcService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Passes the quota from Core to view models, published on the UI thread.
        /// </summary>
        public Task SendUserMetadata(RalveRiaUserCloudQuota userQuota)
        {
            return _eventAggregator.PublishOnUIThreadAsync(new QuotaReceivedMessage { UserQuota = userQuota });
        }
    }
}
