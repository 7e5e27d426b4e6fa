/*
 * Answers the same feature questions as the DevCycle-backed service but from a JSON file in the
 * user's local application data, with no network call. Each query turns the DevCycleFeature member
 * into its key, reads and parses the whole file, and returns that key's boolean, or the method's
 * fallback when the file or the key is absent. Nothing is cached, so edits to the file take effect
 * on the next query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;

namespace EvriLix.FeatureToggle
{
	public class DevCycleLocalFeatureToggleService : IFeatureToggleService
	{
		private const string LOCAL_CONFIG_FILE_NAME = "feature_toggle_local_config.json";
		/// <summary>
		/// Serialized empty JSON object returned as the extension categories, since the local file
		/// is read only as string-to-boolean pairs.
		/// </summary>
		private const string EMPTY_EXTENSION_CATEGORIES_SERIALIZED = "{}";
		/// <summary>
		/// Resolves to LocalApplicationData\EvriLix\feature_toggle_local_config.json for the
		/// current Windows user.
		/// </summary>
		private readonly string _localConfigFilePath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
			"EvriLix", 
			LOCAL_CONFIG_FILE_NAME);
		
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
			// Fallback true, matching the remote service, so Windows Hello is on unless the file
			// sets its key to false.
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

		/// <summary>
		/// Never reads the file; because the config is parsed as string-to-bool, this always
		/// returns "{}".
		/// </summary>
		public Task<string> ExtensionCategories() => Task.FromResult(EMPTY_EXTENSION_CATEGORIES_SERIALIZED);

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
        /// Returns an already-completed task, so callers awaiting it run the file read
        /// synchronously on their own thread.
        /// </summary>
        private Task<bool> GetFeatureFlag(DevCycleFeature feature, bool defaultValue)
		{
			var key = feature.ToDescription(true);
			return Task.FromResult(GetValueFromLocalConfig(key, defaultValue));
		}
		
		private bool GetValueFromLocalConfig(string key, bool defaultValue)
		{
			if (File.Exists(_localConfigFilePath))
			{
				// Parses the whole file on every call; malformed JSON or a non-boolean value makes
				// Newtonsoft throw, and nothing here catches it.
				var config = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(_localConfigFilePath));
				// A file whose content is the JSON literal null deserializes to null and falls
				// through to the default. Example: with {"K": true} where K is the trash-bin key,
				// IsTrashBinEnabled returns true; with {} it returns false.
				if (config != null && config.TryGetValue(key, out var value))
				{
					return value;
				}
			}

			return defaultValue;
		}
	}
}
