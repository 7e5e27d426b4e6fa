/*
 * When a user key chain is created, seeds the NPS survey values through the gRPC service, but only
 * if the NPS form feature toggle is on. It first stores the next survey time, which is the value
 * of GetQuarterAfterUpcoming for the current UTC time in Unix milliseconds. It then resets the
 * close count to zero, and each call is awaited before the next.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Feedback;
using EvriLix.Core.Extensions;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.Data.Tray.Events;

namespace EvriLix.SysTray.Services.Feedback {
    public class FeedbackValueInitializer : INotificationHandler<UserKeyChainCreated> {
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly INpsManagementGrpcService _npsManagementGrpcService;
        private readonly IFeatureToggleService _featureToggleService;

        public FeedbackValueInitializer(IDateTimeProvider dateTimeProvider, INpsManagementGrpcService npsManagementGrpcService, IFeatureToggleService featureToggleService) {
            _dateTimeProvider = dateTimeProvider;
            _npsManagementGrpcService = npsManagementGrpcService;
            _featureToggleService = featureToggleService;
        }

        public Task Handle(UserKeyChainCreated notification, CancellationToken cancellationToken) {
            return InitializeNpsRules();
        }

        private async Task InitializeNpsRules() {
            if (!await _featureToggleService.IsNpsFormEnabled()) {
                return;
            }

            await _npsManagementGrpcService.CreateNextNpsTime(_dateTimeProvider.UtcNow.GetQuarterAfterUpcoming().ToUnixTimeInMilliseconds());
            await _npsManagementGrpcService.CreateNpsCloseCount(0);
        }
    }
}
