/*
 * Loads and saves one user's settings as a JSON file named after the user id in the app data
 * folder, and links each step to the client sync service. LoadUserSettings reads the file,
 * publishes UserSettingsLoaded, then starts a sync. A setting change goes through
 * OnUserSettingUpdated, which publishes UserSettingsUpdated; this class's own Handle then saves
 * the file and starts another sync. A static semaphore lets only one read or write touch a
 * settings file at a time, and user id 0 gets blank settings and is never written.
 */
using MediatR;
using Newtonsoft.Json;
using EvriLix.Api.Contracts.MultiFactorAuthentication;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Tray.Events.UserSettings;
using EvriLix.Infrastructure.CalvoTra;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UserSettingsLoaded = EvriLix.Core.Settings.Notifications.UserSettingsLoaded;

namespace EvriLix.SysTray.Services.Settings
{
    [AppScope(Scope.Singleton)]
    public class UserSettingsManager : UserSettingsManagerBase, IUserSettingsManager, INotificationHandler<UserSettingsUpdated>
    {
        /// <summary>
        /// limits the concurrent access if there are some tray ipc messages try to write simultaneously,
        /// otherwise can lead to errors
        /// </summary>
        private static readonly SemaphoreSlim _settingsFileSemaphore = new(1, 1);
        private readonly IMelranexLogger _logger;
        private readonly IUserSettingsClientSyncService _userSettingsSyncService;
        private readonly CalvoTraService _calvoTraService;
        private readonly IMediator _mediator;

        public UserSettingsManager(IUserSettingsClientSyncService userSettingsSyncService, CalvoTraService calvoTraService, IMediator mediator, IMelranexLogger logger)
            : base(userSettingsSyncService)
        {
            _userSettingsSyncService = userSettingsSyncService;
            _calvoTraService = calvoTraService;
            _mediator = mediator;
            _logger = logger;
        }

        public async Task Handle(UserSettingsUpdated notification, CancellationToken token)
        {
            // Saving is awaited before the sync starts, so the file already holds the new values.
            await Save();
            SyncUserSettings(async () => await _userSettingsSyncService.UserSettingsUpdated());
        }

        public async Task LoadUserSettings(int userId)
        {
            // The field is replaced before the notification goes out, so handlers of
            // UserSettingsLoaded run after the new user's settings are in place.
            _userSettings = await LoadUserSettingsFromFile(userId);
            await _mediator.Publish(new UserSettingsLoaded());
            SyncUserSettings(async () => await _userSettingsSyncService.UserSettingsLoaded(_userSettings));
        }

        public new void UnloadUserSettings()
        {
            base.UnloadUserSettings();
        }

        public async Task<bool> IsMultiFactorAuthenticationEnabled()
        {
            // Any status other than Enabled gives false; errors from the service call reach the
            // caller.
            return await _calvoTraService.GetMultiFactorAuthenticationStatus(CancellationToken.None) == MultiFactorAuthenticationStatus.Enabled;
        }

        private async Task<UserSettings> LoadUserSettingsFromFile(int userId)
        {
            if (userId == 0)
            {
                return new UserSettings(0);
            }

            var settingsPath = GetSettingsPath(userId);

            // A missing file is checked before taking the semaphore and yields fresh settings for
            // that user.
            if (!IO.FileExists(settingsPath))
            {
                return new UserSettings(userId);
            }

            try
            {
                await _settingsFileSemaphore.WaitAsync();
                var serializer = new JsonSerializer();

                using var fileStream = IO.Open(settingsPath, fileAccess: FileAccess.Read);
                using var streamReader = new StreamReader(fileStream);
                using var jsonReader = new JsonTextReader(streamReader);

                // A null result from the serializer also falls back to fresh settings for the
                // user.
                return serializer.Deserialize<UserSettings>(jsonReader) ?? new UserSettings(userId);
            }
            catch (Exception e)
            {
                // A read or parse failure is logged and replaced by fresh settings, so loading
                // still completes; the next Save then overwrites the file.
                _logger.Error("Failed to deserialize and load user settings", e);
                return new UserSettings(userId);
            }
            finally
            {
                _settingsFileSemaphore.Release();
            }
        }

        public async Task Save()
        {
            if (_userSettings.UserId == 0)
            {
                return;
            }

            try
            {
                await _settingsFileSemaphore.WaitAsync();
                var serializer = new JsonSerializer();

                // The using declarations end with the try block, so the writer is flushed and the
                // file closed before the finally releases the semaphore.
                using var fileStream = IO.Create(GetSettingsPath(_userSettings.UserId));
                using var streamWriter = new StreamWriter(fileStream);
                using var jsonWriter = new JsonTextWriter(streamWriter);

                serializer.Serialize(jsonWriter, _userSettings);
            }
            catch (Exception e)
            {
                // Failures are only logged; callers of Save are not told the write did not happen.
                _logger.Error("Failed to serialize and save user settings", e);
            }
            finally
            {
                _settingsFileSemaphore.Release();
            }
        }

        private static string GetSettingsPath(int userId)
        {
            // For user 42 this gives "42.settings" inside the app data path.
            return IO.PathCombine(PathConstants.AppDataPath, $"{userId}.settings");
        }

        public void UserSettingsRetrieved(int userId)
        {
            SyncUserSettings(async () => await _userSettingsSyncService.UserSettingsRetrieved(userId));
        }

        protected override string GetPipeName()
        {
            return "evrilix-app/routing-ipc";
        }

        protected override void OnUserSettingUpdated(bool hasToBeSynced = false, Action syncAction = null)
        {
            base.OnUserSettingUpdated(hasToBeSynced, syncAction);
            // The base handling runs first; the publish is not awaited, and its handler in this
            // class saves the file.
            _mediator.Publish(new UserSettingsUpdated());
        }
    }
}
