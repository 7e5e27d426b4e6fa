/*
 * Answers feature-flag questions by passing each one to the injected cloud app with a fixed
 * feature value, so every method is one awaited lookup and the service keeps no state besides that
 * reference.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;
using EvriLix.SharedLib.Rest.Exceptions;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading.Tasks;

namespace EvriLix.Services {
    [AppScope(Scope.Global, true)]
    public class FeatureToggleService : IFeatureToggleService {

        /// <summary>
        /// Every check reads through this reference, uncached.
        /// </summary>
        private readonly ICloudApp _cloudApp;
        public FeatureToggleService(ICloudApp cloudApp) {
            _cloudApp = cloudApp;
        }

        public async Task<bool> IsCloudToLocalConvertEnabled() {
            return await _cloudApp.IsFeatureEnabled(FeatureEnum.CloudToLocalConvert);
        }

        /// <summary>
        /// Queries ForceApplicationUpdate, the only feature value not named like its method.
        /// </summary>
        public async Task<bool> IsForceUpdateEnabled() {
            return await _cloudApp.IsFeatureEnabled(FeatureEnum.ForceApplicationUpdate);
        }

        public async Task<bool> IsLocalToCloudConvertEnabled() {
            return await _cloudApp.IsFeatureEnabled(FeatureEnum.LocalToCloudConvert);
        }

        public async Task<bool> IsCloudShareEnabled() {
            return await _cloudApp.IsFeatureEnabled(FeatureEnum.CloudShare);
        }
    }
}
