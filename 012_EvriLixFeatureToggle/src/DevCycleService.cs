/*
 * Fetches one feature flag from DevCycle for the signed-in user, building a DevCycleUser from the
 * current user and the assembly version before each call. Failures inside the fetch are logged and
 * turned into the caller's fallback, so flag readers normally get a value rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevCycle.SDK.Server.Common.Model;
using DevCycle.SDK.Server.Common.Model.Cloud;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Version = System.Version;

namespace EvriLix.FeatureToggle
{
	[AppScope(Scope.Singleton, true, AppUsing.UiProcess)]
	public class DevCycleService : IDevCycleService
	{
		private const string USER_PLAN_PROPERTY_KEY = "User Data";
		private const string APP_VERSION_REVISION_PROPERTY_KEY = "App Version Revision";
		private const string UNKNOWN_USER_ID = "UnknownId";
		private const string USER_TYPE_PROPERTY_KEY = "userType";
		
		private readonly IMelranexLogger _logger;
		private readonly ICurrentUser _currentUser;
		private readonly IDevCycleClientWrapper _clientWrapper;

		public DevCycleService(
			IMelranexLogger logger,
			ICurrentUser currentUser,
			IDevCycleClientWrapper clientWrapper)
		{
			_clientWrapper = clientWrapper;
			_currentUser = currentUser;
			_logger = logger;
		}

		public async Task<T> GetFeatureFlag<T>(string featureKey, T defaultValue)
		{
			Version version = ApplicationSettings.AssemblyVersion;
			string? userId = _currentUser.User?.Uuid.ToString();
			// An absent user or an empty Uuid string is sent to DevCycle as "UnknownId", while the
			// log lines below still print the raw userId.
			string id = string.IsNullOrEmpty(userId) ? UNKNOWN_USER_ID : userId;
			string? appVersion = version?.ToString(3);
			double registerDate = 0;

			var customData = new Dictionary<string, object>
			{
				{ USER_PLAN_PROPERTY_KEY, _currentUser.User?.UserPlan.ToString().ToLower() ?? string.Empty},
				{ APP_VERSION_REVISION_PROPERTY_KEY, version?.Revision ?? 0},
				{ USER_TYPE_PROPERTY_KEY, UserPlanToValue(_currentUser.User)}
			};

			var user = new DevCycleUser(id,
				null,
				null,
				null,
				null,
				appVersion,
				registerDate,
				customData);

			try
			{
				Variable<T> featureFlagDevCycleFetchResult = await _clientWrapper.GetFeatureFlagValue(
					featureKey,
					user,
					defaultValue);
				
				// A defaulted result is logged as an error but still returned, and its value is
				// the fallback the caller passed.
				if (featureFlagDevCycleFetchResult.IsDefaulted)
				{
					_logger.Error($"Default value returned from DevCycle, feature: {featureKey}, app version: {version}, user id: {userId}");
				}
				
				_logger.Debug($"Returned {featureFlagDevCycleFetchResult.Value} from DevCycle, feature: {featureKey}, version: {version}, user id: {userId}");
				
				return featureFlagDevCycleFetchResult.Value;
			}
			catch (Exception ex)
			{
				_logger.Error($"Error while fetching feature flag from DevCycle, msg: {ex}", ex);
				
				return defaultValue;
			}
		}

		/// <summary>
		/// Maps the plan to a tier: no user, Default or Freemium give 0, Premium 1, Business 2.
		/// </summary>
		private static int UserPlanToValue(IUser? user)
		{
			if (user == null)
			{
				// No user is same as Free
				return 0;
			}

			switch (user.UserPlan)
			{
				case UserPlan.Default or UserPlan.Freemium:
					return 0;

				case UserPlan.Premium:
					return 1;

				case UserPlan.Business:
					return 2;

				default:
					// Any other plan throws here while customData is built, before the try block,
					// so the exception reaches the caller instead of becoming the fallback.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
