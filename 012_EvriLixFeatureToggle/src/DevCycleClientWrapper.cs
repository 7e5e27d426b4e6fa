/*
 * Builds one DevCycle cloud client when constructed, using the production SDK key and a console
 * logger, and hands every feature-variable lookup straight to it. The same client serves all
 * lookups until DisposeClient is called.
 */
using System.Threading.Tasks;
using DevCycle.SDK.Server.Cloud.Api;
using DevCycle.SDK.Server.Common.Model;
using DevCycle.SDK.Server.Common.Model.Cloud;
using Microsoft.Extensions.Logging;
using EvriLix.Core.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FeatureToggle
{
	[AppScope(Scope.Singleton, true, AppUsing.UiProcess)]
	public class DevCycleClientWrapper : IDevCycleClientWrapper
	{
		private readonly DevCycleCloudClient _client;

		public DevCycleClientWrapper()
		{
			var apiKey = GetApiKey();
			
			_client = new DevCycleCloudClientBuilder()
				.SetSDKKey(apiKey)
				.SetLogger(LoggerFactory.Create(builder => builder.AddConsole()))
				.Build();
		}

		private string GetApiKey()
		{
			return DevCycleApiKeyProvider.GetDevCycleProductionApiKey();
		}

		/// <summary>
		/// Returns the SDK's Variable, whose IsDefaulted flag the caller checks to tell a served
		/// value from the fallback.
		/// </summary>
		public Task<Variable<T>> GetFeatureFlagValue<T>(string key, DevCycleUser user, T defaultValue)
		{
			return _client.VariableAsync(user, key, defaultValue);
		}

		public void DisposeClient()
		{
			_client?.Dispose();
		}
	}
}
