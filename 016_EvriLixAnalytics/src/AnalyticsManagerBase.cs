/*
 * Keeps an analytics opt-in flag in step with the user's share-stats setting and derives an
 * identifier from the signed-in user's numeric id. The flag is read once in the constructor and
 * read again whenever MediatR delivers a settings-loaded or settings-updated notification. After
 * each refresh, the matching virtual hook is called so subclasses can react. The identifier is
 * built only when first requested and is then cached for the life of the instance.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Api;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.Core.Settings.Notifications;
using EvriLix.Core.UserSession;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using Sodium;
using UserSettingsUpdated = EvriLix.Data.Tray.Events.UserSettings.UserSettingsUpdated;

namespace EvriLix.Analytics
{
    public class AnalyticsManagerBase : INotificationHandler<UserSettingsLoaded>, INotificationHandler<UserSettingsUpdated>
    {
        protected readonly AnalyticsClient AnalyticsClient;
        protected readonly CurrentUser CurrentUser;
        protected readonly IUserSettingsManager _userSettingsManager;
        protected readonly IMelranexLogger Logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Subclasses read this flag; only the constructor and the two handlers write it.
        /// </summary>
        protected bool IsAnalyticsEnabled;
        private string _analyticsId = string.Empty;

        public AnalyticsManagerBase(AnalyticsClient analyticsClient, CurrentUser currentUser, IUserSettingsManager userSettingsManager)
        {
            AnalyticsClient = analyticsClient;
            CurrentUser = currentUser;
            _userSettingsManager = userSettingsManager;

            IsAnalyticsEnabled = _userSettingsManager.GetShareStats();
        }

        public Task Handle(UserSettingsLoaded notification, CancellationToken token)
        {
            // The flag is refreshed before the hook runs, so an override sees the new setting.
            IsAnalyticsEnabled = _userSettingsManager.GetShareStats();
            OnUserSettingsLoaded();
            return Task.CompletedTask;
        }

        public Task Handle(UserSettingsUpdated notification, CancellationToken token)
        {
            IsAnalyticsEnabled = _userSettingsManager.GetShareStats();
            OnUserSettingsUpdated();
            return Task.CompletedTask;
        }

        protected virtual void OnUserSettingsLoaded() { }
        protected virtual void OnUserSettingsUpdated() { }

        protected string GetAppId()
        {
            // Nothing shown clears the cached value, so a later change of user keeps the first
            // identifier.
            if (!string.IsNullOrWhiteSpace(_analyticsId))
            {
                return _analyticsId;
            }

            // With no user or an id of 0, the empty string is returned without caching, so a later
            // call can still compute the identifier.
            if (CurrentUser?.User == null || CurrentUser?.User?.Id == 0)
            {
                return string.Empty;
            }

            var id = CurrentUser.User.Id;
            // SHA-256 of the decimal id text gives 32 bytes; only 16 are kept because the Guid
            // byte constructor needs exactly 16.
            var hash = CryptoHash.Sha256(id.ToString());
            hash = hash.Copy(0, 16);

            var guid = new System.Guid(hash);

            _analyticsId = guid.ToString();

            return _analyticsId;
        }
    }
}
