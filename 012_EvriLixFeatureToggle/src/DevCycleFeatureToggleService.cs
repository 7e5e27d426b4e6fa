/*
 * Answers each named feature question by turning a DevCycleFeature member into its string key and
 * asking IDevCycleService for that flag, with a fixed fallback per question. Every method awaits
 * the same private GetFeatureFlag, so the value comes from that service, including the fallback
 * when DevCycle serves none. Most flags fall back to false; Windows Hello falls back to true and
 * the extension categories to an empty string.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;

namespace EvriLix.FeatureToggle
{
	public class DevCycleFeatureToggleService : IFeatureToggleService
	{
		private readonly IDevCycleService _devCycleService;

		public DevCycleFeatureToggleService(IDevCycleService devCycleService)
		{
			_devCycleService = devCycleService;
		}
		
		public async Task<bool> IsCloudToLocalConvertEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerConvertCloudToLocalLockerEnabled, false);
		}

		public async Task<bool> IsForceUpdateEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.UpdateDevCycleMandatoryShowAppEnabled, false);
		}

		public async Task<bool> IsLocalToCloudConvertEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerConvertLocalToCloudLockerEnabled, false);
		}

		public async Task<bool> IsCloudShareEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerCloudToCloudShareEnabled, false);
		}

		public async Task<bool> IsB2BToB2CShareEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerCloudToCloudB2BShareEnabled, false);
		}

		public async Task<bool> IsWindowsHelloEnabled()
		{
			// The one boolean flag whose fallback is true, so Windows Hello stays on when no value
			// is served for it.
			return await GetFeatureFlag(DevCycleFeature.ClientWhelloEnabled, true);
		}

		public async Task<bool> IsShareForGroupsEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerCloudShareToGroupsEnabled, false);
		}

		public async Task<bool> IsShareViaLinkEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerCloudShareViaLinkEnabled, false);
		}

		public async Task<bool> IsShareFaceliftEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerCloudShareFaceliftEnabled, false);
		}
		
		public async Task<bool> IsLockerVersionMigration()
		{
			return await GetFeatureFlag(DevCycleFeature.ServerCloudVersionUpgradeFeature, false);
		}

		public async Task<bool> IsNpsFormEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ClientNpsEnabled, false);
		}

		public async Task<bool> IsTrashBinEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ClientTrashBinEnabled, false);
		}

		public async Task<string> ExtensionCategories()
		{
			// A string flag rather than a boolean; with no served value the caller gets an empty
			// string, while the local service returns "{}" instead.
			return await GetFeatureFlag(DevCycleFeature.ClientExtensionCategories, string.Empty);
		}
		
		public async Task<bool> IsNotificationsFaceliftEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ClientNotificationsFaceliftEnabled, false);
		}

		public async Task<bool> IsAutomaticFeedbackEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ClientAutomaticFeedbackEnabled, false);
		}

		public async Task<bool> IsRoleChangeEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ClientRoleChangeEnabled, false);
		}

		public async Task<bool> IsRemoveLocalLockersEnabled()
		{
			return await GetFeatureFlag(DevCycleFeature.ClientRemoveLocalLockersEnabled, false);
		}

		/// <summary>
		/// Generic so the same path serves both the boolean flags and the string flag; T is
		/// inferred from the fallback, e.g. false gives Task&lt;bool&gt;.
		/// </summary>
		private async Task<T> GetFeatureFlag<T>(DevCycleFeature feature, T defaultValue)
		{
			// The key string comes from the enum member via ToDescription(true), so the methods
			// above never hold key text themselves.
			var key = feature.ToDescription(true);
			return await _devCycleService.GetFeatureFlag(key, defaultValue);
		}
	}
}
