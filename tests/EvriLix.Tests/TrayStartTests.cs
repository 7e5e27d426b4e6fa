using EvriLix.Analytics.Services.Topics.Sync;
using EvriLix.Core.Topics.Sync;
using Melranex.Communication.Ipc.Routing.Common;
using Xunit;

namespace EvriLix.Tests;

public class TrayStartTests
{
    [Fact]
    public void TheRoutingServerTakesTheSyncEventsServiceThatTheAnalyticsModuleServes()
    {
        // The routing server validates each served interface as it starts; a sync result's sharees are a list, which the IPC carries.
        GrpcRoutedValidators.IsCompatibleGrpcServerImplementation(typeof(ISyncEventsService), new SyncEventsService(null, null));
    }
}
