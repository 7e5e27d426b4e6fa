/*
 * Handles incoming settings-sync calls and relays them into the client. A loaded settings object
 * is stored in the settings manager and then announced with a UI-thread message. An update only
 * publishes a message. A retrieval asks the manager to load settings for the given user id.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Client.Messages;

namespace EvriLix.Settings
{
    public class UserSettingsClientSyncService : UserSettingsSyncService,
        IGrpcService<IUserSettingsClientSyncService>, IGrpcServiceBuilder, IUserSettingsClientSyncService,
        IUserSettingsSyncService
    {
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IEventAggregator _eventAggregator;

        public UserSettingsClientSyncService(IUserSettingsManager userSettingsManager, IEventAggregator eventAggregator)
            : base(userSettingsManager)
        {
            _userSettingsManager = userSettingsManager;
            _eventAggregator = eventAggregator;
        }

        public Task UserSettingsLoaded(UserSettings userSettings)
        {
            // Stored before publishing so that handlers of UserSettingsLoadedMessage read the new
            // settings.
            _userSettingsManager.SetUserSettings(userSettings);
            return _eventAggregator.PublishOnUIThreadAsync(new UserSettingsLoadedMessage());
        }

        public Task UserSettingsUpdated()
        {
            return _eventAggregator.PublishOnUIThreadAsync(new UserSettingsUpdatedMessage());
        }

        public Task UserSettingsRetrieved(int userId)
        {
            // The caller gets a completed task at once, whether or not loading has finished.
            _userSettingsManager.LoadUserSettings(userId);
            return Task.CompletedTask;
        }
    }
}
