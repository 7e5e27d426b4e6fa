/*
 * Builds analytics events as lists of key/value fields and posts them through the analytics
 * client, but only while the user's share-stats setting is on. The country code is requested in
 * the constructor and awaited on the first event, with a fresh request as fallback while it is
 * still blank. The app id is read from the data generator whenever the cached one is empty. Both
 * values are cached in fields and reused for later events, and a MediatR
 * UserUnauthenticatedMessage clears the app id so the next event reads it again. A separate method
 * maps a locker path to a cloud or local analytics category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Analytics.Interfaces.AnalyticsUtility;
using EvriLix.Api.Contracts;
using EvriLix.Api.Interface;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using IAnalyticsClient = EvriLix.Api.Interface.IAnalyticsClient;

namespace EvriLix.Analytics
{
    /// <summary>
    /// Registered as a MediatR notification handler so sign-out messages reach Handle below and
    /// reset the cached app id.
    /// </summary>
    public class AnalyticsManager : IAnalyticsManager, INotificationHandler<UserUnauthenticatedMessage>
    {
        private readonly IApiClient _apiClient;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IAnalyticsDataGenerator _analyticsDataGenerator;
        private readonly IAnalyticsClient _analyticsClient;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Stays null until a country code has been read; a blank string is treated as unresolved
        /// by TriggerEvent.
        /// </summary>
        private string? _countryCode;
        /// <summary>
        /// Started in the constructor and never replaced, so a failed request is not retried
        /// through this task; TriggerEvent falls back to a fresh call instead.
        /// </summary>
        private Task<string> _countryCodeTask;
        /// <summary>
        /// Empty means not yet read or cleared on sign-out; TriggerEvent reads it again whenever it
        /// is blank.
        /// </summary>
        private string _appId;

        public AnalyticsManager(
            IApiClient apiClient,
            IUserSettingsManager userSettingsManager,
            IAnalyticsDataGenerator analyticsDataGenerator,
            IAnalyticsClient analyticsClient,
            IMelranexLogger logger
            )
        {
            _apiClient = apiClient;
            _userSettingsManager = userSettingsManager;
            _analyticsDataGenerator = analyticsDataGenerator;
            _analyticsClient = analyticsClient;
            _logger = logger;
            _countryCode = null;
            _appId = string.Empty;
            // Starting the request here lets it run before the first event, which then usually
            // only awaits the result.
            _countryCodeTask = _apiClient.GetCountryCode();
         }

        public async Task TriggerEvent(AnalyticsEvent analyticsEvent)
        {
            // With stats sharing off, the method returns before any network call, so nothing is
            // fetched or sent.
            if (!_userSettingsManager.GetShareStats())
            {
                return;
            }

            // If SetAppId fails, _appId stays empty, the event is still sent with an empty cid,
            // and the next event tries again.
            if (string.IsNullOrWhiteSpace(_appId))
            {
                SetAppId();
            }

            // A faulted or cancelled task is not awaited, because awaiting it would rethrow. The check below
            // then makes a new request.
            if (_countryCode == null && !_countryCodeTask.IsFaulted && !_countryCodeTask.IsCanceled)
            {
                try
                {
                    // An exception from the request is logged and swallowed here, leaving
                    // _countryCode null for the fallback below.
                    _countryCode = await _countryCodeTask;
                }
                catch (Exception)
                {
                    _logger.Warning("AnalyticsManager - failed getting country code for analytics");
                }
            }

            if (string.IsNullOrWhiteSpace(_countryCode))
            {
                // Not wrapped in try, so a failure here propagates to the caller and no event is
                // posted; a blank result is sent as is and the request repeats on the next event.
                _countryCode = await _apiClient.GetCountryCode();
            }

            // Fields present on every event; dp and cd1 both carry the app version, and z gets a
            // new value from GetRandomString per event.
            var analyticsData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("t", "event"),
                new KeyValuePair<string, string>("platform", "windows"),
                new KeyValuePair<string, string>("ec", analyticsEvent.Category),
                new KeyValuePair<string, string>("ea", analyticsEvent.Action),
                new KeyValuePair<string, string>("cid", _appId),
                new KeyValuePair<string, string>("z", GetRandomString()),
                new KeyValuePair<string, string>("geoid", _countryCode),
                new KeyValuePair<string, string>("dp", ApplicationSettings.GetAppVersionForMonitoring()),
                new KeyValuePair<string, string>("cd1", ApplicationSettings.GetAppVersionForMonitoring()),
                new KeyValuePair<string, string>("sr", DevicePropertiesGetter.MainScreenResolution())
            };


            // Optional fields are appended only when set: strings must be non-empty (a single
            // space still counts) and numbers non-null, sent via ToString.
            if (!string.IsNullOrEmpty(analyticsEvent.Label))
            {
                analyticsData.Add(new KeyValuePair<string, string>("el", analyticsEvent.Label));
            }

            if (analyticsEvent.Value != null)
            {
                analyticsData.Add(new KeyValuePair<string, string>("ev", analyticsEvent.Value.ToString()));
            }

            if (analyticsEvent.Cm1 != null)
            {
                analyticsData.Add(new KeyValuePair<string, string>("cm1", analyticsEvent.Cm1.ToString()));
            }

            if (!string.IsNullOrEmpty(analyticsEvent.Cd2))
            {
                analyticsData.Add(new KeyValuePair<string, string>("cd2", analyticsEvent.Cd2));
            }

            if (!string.IsNullOrEmpty(analyticsEvent.Cd3))
            {
                analyticsData.Add(new KeyValuePair<string, string>("cd3", analyticsEvent.Cd3));
            }

            await _analyticsClient.PostEventToAnalyticsProxy(analyticsData);
        }

        /// <summary>
        /// Builds the z value from the 26 upper-case letters and 10 digits, passed through Shuffle
        /// and SafeToArray.
        /// </summary>
        private static string GetRandomString()
        {
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var random = chars.Shuffle().SafeToArray();

            return new string(random);
        }

        /// <summary>
        /// Public so callers can refresh the id; on failure it logs a warning and resets _appId to
        /// empty rather than keeping an older value.
        /// </summary>
        public void SetAppId()
        {
            if (!_analyticsDataGenerator.TryGetAppId(out var appId))
            {
                _logger.Warning("AnalyticsManager - failed getting applicationId for analytics");
                _appId = string.Empty;
                return;
            }

            _appId = appId;
        }

        /// <summary>
        /// A path under the signed-in user's cloud locker folder is a cloud locker; any other path
        /// is a local one.
        /// </summary>
        public AnalyticsCategory GetAnalyticsCategoryFromLockerPath(string lockerPath)
        {
            // Read on every call, so the current setting is always used rather than a cached copy.
            var cloudLockerPath = SettingsManager.CloudLockerPath;

            // Prefix match ignoring case: with a cloud path of C:\Cloud, both C:\cloud\a and
            // C:\Cloud2\a count as cloud. An empty or null cloud path makes every path local; a
            // null lockerPath throws when a cloud path is set.
            return !string.IsNullOrEmpty(cloudLockerPath) && lockerPath.StartsWith(cloudLockerPath, StringComparison.InvariantCultureIgnoreCase)
                ? AnalyticsCategory.CloudSecuredLocker
                : AnalyticsCategory.LocalSecuredLocker;
        }

        /// <summary>
        /// Only the app id is cleared; the cached country code is kept across sign-outs, and the
        /// handler completes synchronously.
        /// </summary>
        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
        {
            _appId = string.Empty;
            return Task.CompletedTask;
        }
    }
}
