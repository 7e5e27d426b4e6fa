/*
 * Gates MediatR notification handling behind a feature flag: Handle asks the injected feature
 * config whether the constructor-supplied feature is enabled, passing the cancellation token
 * along. Only then does it forward the notification to the subclass's HandleIfEnabled; otherwise
 * the notification is dropped with no error.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using EvriLix.Data.Contracts;
using EvriLix.Data.Features;

namespace EvriLix.Infrastructure.Modules {
    public abstract class FeatureEventHandlerBase<TFeature, TEvent> : INotificationHandler<TEvent>
        where TFeature : IFeature
        where TEvent : INotification {
        private readonly IEvriLixFeatureConfig _evriLixFeatureConfig;
        private readonly TFeature _feature;

        public FeatureEventHandlerBase(IEvriLixFeatureConfig evriLixFeatureConfig, TFeature feature) {
            _evriLixFeatureConfig = evriLixFeatureConfig;
            _feature = feature;
        }

        public async Task Handle(TEvent notification, CancellationToken cancellationToken) {
            if (await _evriLixFeatureConfig.IsFeatureEnabled(_feature, cancellationToken)) {
                await HandleIfEnabled(notification, cancellationToken);
            }
        }

        /// <summary>
        /// Subclasses put their handling here; Handle skips it whenever the feature is disabled.
        /// </summary>
        public abstract Task HandleIfEnabled(TEvent notification, CancellationToken cancellationToken);
    }
}
