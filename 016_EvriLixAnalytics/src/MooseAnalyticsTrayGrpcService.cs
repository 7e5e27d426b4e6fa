/*
 * Receives Moose analytics messages through the tray's gRPC service and hands each one to the
 * Moose analytics manager.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics
{
    public class MooseAnalyticsTrayGrpcService : IGrpcService<IMooseAnalyticsTrayGrpcService>, IGrpcServiceBuilder, IMooseAnalyticsTrayGrpcService
    {
        private readonly IMooseAnalyticsManager _mooseAnalyticsManager;

        public MooseAnalyticsTrayGrpcService(IMooseAnalyticsManager mooseAnalyticsManager)
        {
            _mooseAnalyticsManager = mooseAnalyticsManager;
        }

        /// <summary>
        /// The manager is called synchronously before the completed task is returned, so an
        /// exception it throws reaches the caller directly rather than through the task.
        /// </summary>
        public Task SendEvent(AnalyticsMessage payload)
        {
            _mooseAnalyticsManager.TriggerMooseAction(payload);

            return Task.CompletedTask;
        }
    }
}
