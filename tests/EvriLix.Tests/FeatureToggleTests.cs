using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DevCycle.SDK.Server.Common.Model;
using DevCycle.SDK.Server.Common.Model.Cloud;
using EvriLix.Core.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.FeatureToggle;
using EvriLix.Logging.Interfaces;
using EvriLix.FeatureToggle.Models;
using EvriLix.Services;
using FeatureConfig;
using FeatureConfig.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class FeatureToggleTests
{
    [Fact]
    public void AdditionalDataReadsTheAvailabilityRangeOfAFeatureFlag()
    {
        var data = JsonConvert.DeserializeObject<AdditionalData>("{\"Availability\":\"5-20\",\"Environment\":\"prod\"}");
        Assert.Equal(5, data.Availability.Minimum);
        Assert.Equal(20, data.Availability.Maximum);
        Assert.Equal("prod", data.Environment);

        Assert.Contains("\"Availability\":\"5-20\"", JsonConvert.SerializeObject(data));
        Assert.Null(JsonConvert.DeserializeObject<AdditionalData>("{\"Availability\":null}").Availability);
        Assert.ThrowsAny<System.Exception>(() => JsonConvert.DeserializeObject<AdditionalData>("{\"Availability\":\"five-20\"}"));
    }

    private sealed class OneFileProvider : IFileProvider
    {
        private const string Json = """
            { "Version": 1, "Configs": [
              { "Feature": "CloudShare", "Type": "bool", "Settings": [ { "Value": true, "Weight": 1 } ] },
              { "Feature": "WindowsHello", "Type": "bool", "Settings": [ { "Value": false, "Weight": 1 } ] } ] }
            """;

        public Task<byte[]> GetAsync(string fileName, CancellationToken ct) =>
            Task.FromResult(Encoding.UTF8.GetBytes(fileName.EndsWith(".json") ? Json : "1"));
    }

    [Fact]
    public async Task FeatureSwitchesAreReadFromTheFeatureConfigUnderTheFeatureName()
    {
        var config = new FeatureConfigFactoryBuilder().WithFileProvider(new OneFileProvider())
            .WithAppEnvironment("default", Version.Parse("1.0")).Build().Create("EvriLix_PROD");
        await config.Synchronize();
        var toggles = new FeatureToggleService(new EvriLixFeatureConfig(config));

        Assert.True(await toggles.IsCloudShareEnabled());
        Assert.False(await toggles.IsWindowsHelloEnabled());
        Assert.False(await toggles.IsCloudToLocalConvertEnabled());
    }

    /// <summary>Hands out the signed-in user, and for a flag records the DevCycle user it was asked for and fails.</summary>
    public class DevCycleFakes : DispatchProxy
    {
        public static User SignedIn;
        public static DevCycleUser Asked;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "get_User") return SignedIn;
            if (method.Name != "GetFeatureFlagValue") return null;
            Asked = (DevCycleUser)args[1];
            throw new InvalidOperationException("offline");
        }
    }

    [Fact]
    public async Task DevCycleService_RanksTheUsersPlanForTargeting_AndFallsBackToTheDefaultWhenTheClientFails()
    {
        DevCycleFakes.SignedIn = (User)RuntimeHelpers.GetUninitializedObject(typeof(User));
        DevCycleFakes.SignedIn.UserPlan = UserPlan.Premium;
        var service = new DevCycleService(DispatchProxy.Create<IMelranexLogger, DevCycleFakes>(),
            DispatchProxy.Create<ICurrentUser, DevCycleFakes>(), DispatchProxy.Create<IDevCycleClientWrapper, DevCycleFakes>());

        Assert.True(await service.GetFeatureFlag("cloud-share", true));
        Assert.Equal(1, DevCycleFakes.Asked.CustomData["userType"]);
    }
}
