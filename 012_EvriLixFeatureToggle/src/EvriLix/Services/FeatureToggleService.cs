/*
 * Serves a fixed set of feature switches as async yes/no queries. Each one forwards to
 * IEvriLixFeatureConfig with its FeatureEnum value and a fallback. Four switches fall back to
 * false and WindowsHello alone falls back to true. The class is registered with logon scope and
 * also implements the gRPC service interfaces.
 */
using System.Threading.Tasks;
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.FeatureToggle.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services
{
    [AppScope(Scope.Logon)]
    public class FeatureToggleService : IFeatureToggleService, IGrpcService<IFeatureToggleService>, IGrpcServiceBuilder
    {
        private readonly IEvriLixFeatureConfig _evriLixFeatureConfig;

        public FeatureToggleService(IEvriLixFeatureConfig evriLixFeatureConfig)
        {
            _evriLixFeatureConfig = evriLixFeatureConfig;
        }

        public async Task<bool> IsCloudToLocalConvertEnabled()
        {
            // The false passed here is the default handed to the config lookup.
            return await _evriLixFeatureConfig.IsFeatureEnabled(FeatureEnum.Cloud2LocalConverter, false);
        }

        public async Task<bool> IsForceUpdateEnabled()
        {
            return await _evriLixFeatureConfig.IsFeatureEnabled(FeatureEnum.ForceUpdate, false);
        }

        public async Task<bool> IsLocalToCloudConvertEnabled()
        {
            return await _evriLixFeatureConfig.IsFeatureEnabled(FeatureEnum.Local2CloudConverter, false);
        }

        public async Task<bool> IsCloudShareEnabled()
        {
            return await _evriLixFeatureConfig.IsFeatureEnabled(FeatureEnum.CloudShare, false);
        }

        public async Task<bool> IsWindowsHelloEnabled()
        {
            // Unlike the other switches, this default is true.
            return await _evriLixFeatureConfig.IsFeatureEnabled(FeatureEnum.WindowsHello, true);
        }
    }
}
