using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data;
using R3;
using EvriLix.Shared.Contracts.AppSettings;

namespace EvriLix.Shared;

/// <summary>
/// Owns all disk access for the settings file; reads and saves are serialized by one semaphore.
/// </summary>
internal class AppSettingsStore : IAppSettingsStore
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IJsonSerializerWrapper _jsonWrapper;
    private readonly ILogger<AppSettingsStore> _logger;
    private readonly IExceptionHandler<AppSettingsStore> _exceptionHandler;
    /// <summary>
    /// One permit, so at most one read or save touches the file at a time.
    /// </summary>
    private readonly SemaphoreSlim _appSettingsSemaphore = new(1, 1);
    private readonly Subject<Unit> _fileTouched = new();
    private FileSystemWatcher _watcher;
    private Action<ApplicationSettings> _settingsFileChanged;

    // A save replaces the file, which raises several Changed events, and an editor saving
    // a temp file and renaming it raises still more. The settle window collapses this
    // whole burst into one read of the settled file.
    private static readonly TimeSpan FileSettleWindow = TimeSpan.FromMilliseconds(500);

    public AppSettingsStore(IFileOperationWrapper fileOperationWrapper, IJsonSerializerWrapper jsonWrapper,
        ILogger<AppSettingsStore> logger, IExceptionHandler<AppSettingsStore> exceptionHandler)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _jsonWrapper = jsonWrapper;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    // Watching starts with the first subscriber rather than at construction.
    public event Action<ApplicationSettings> SettingsFileChanged
    {
        // Adding a handler starts the watcher; removing the last one does not stop it.
        add
        {
            StartWatching();
            _settingsFileChanged += value;
        }
        remove => _settingsFileChanged -= value;
    }

    public async Task<ApplicationSettings> GetSettings()
    {
        AppDataPathSafetyCheck();

        // A missing file is reported as DefaultApplicationSettings, which callers tell apart from
        // UnreadableApplicationSettings.
        if (!_fileOperationWrapper.FileExists(AppSettingsConstants.APPS_SETTINGS_PATH))
        {
            _logger.LogInformation("Settings file does not exist");

            return new DefaultApplicationSettings();
        }

        return await ReadAppSettings(logContent: true);
    }

    private void StartWatching()
    {
        // Guards against a second watcher when more than one handler subscribes.
        if (_watcher is not null)
        {
            return;
        }

        try
        {
            _watcher = new FileSystemWatcher(AppConstants.APP_DATA_PATH, "appsettings.json")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                EnableRaisingEvents = true,
            };

            _watcher.Changed += (_, _) => _fileTouched.OnNext(Unit.Default);
            _watcher.Created += (_, _) => _fileTouched.OnNext(Unit.Default);
            _watcher.Renamed += (_, _) => _fileTouched.OnNext(Unit.Default);

            // Debounce emits only after 500 ms with no further events, so one save or editor burst
            // leads to one read.
            _fileTouched
                .Debounce(FileSettleWindow)
                .SubscribeAwait(async (_, _) => await PublishFileChange());
        }
        catch (Exception ex)
        {
             // If watching fails the app keeps running, but outside edits go unnoticed.
             _exceptionHandler.HandleAsWarning(ex, "Failed to start watching the settings file.");
        }
    }

    private async ValueTask PublishFileChange()
    {
        try
        {
            ApplicationSettings updatedSettings = await ReadAppSettings(logContent: false);

            // UnreadableApplicationSettings derives from DefaultApplicationSettings, so this check
            // skips both missing-content and unparsable reads.
            if (updatedSettings is DefaultApplicationSettings)
            {
                // Nothing readable on disk, for example a write still in progress.
                // Keep what is loaded rather than resetting the app to defaults.
                _logger.LogInformation("The settings file changed but could not be read. Keeping what is loaded.");
                return;
            }

            _settingsFileChanged?.Invoke(updatedSettings);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed to re-read the settings file after a change.");
        }
    }
    
    private void AppDataPathSafetyCheck()
    {
        if (_fileOperationWrapper.DirectoryExists(AppConstants.APP_DATA_PATH))
        {
            return;
        }

        _logger.LogInformation("Creating app data directory");

        _fileOperationWrapper.CreateDirectory(AppConstants.APP_DATA_PATH);
    }
    
    /// <summary>
    /// Reads the app settings file. Returns <see cref="UnreadableApplicationSettings"/> when the contents
    /// cannot be deserialized.
    /// </summary>
    /// <param name="logContent">When true the file content is logged at information level.
    /// Startup needs the content this way; the live refresh path sets it false.</param>
    private async Task<ApplicationSettings> ReadAppSettings(bool logContent)
    {
        try
        {
            // The lock is held across open and read so a concurrent save cannot be read half
            // written.
            using (await _appSettingsSemaphore.LockAsync())
            await using (var fileStream = _fileOperationWrapper.OpenRead(AppSettingsConstants.APPS_SETTINGS_PATH))
            {
                using (var reader = new StreamReader(fileStream))
                {
                    var fileContent = await reader.ReadToEndAsync();

                    var options = new JsonSerializerOptions
                    {
                        Converters = { new JsonStringEnumConverter() },
                    };

                    // Deserialize directly from the buffered string.
                    await using (var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(fileContent)))
                    {
                        ApplicationSettings? data = await _jsonWrapper
                            .DeserializeAsync<ApplicationSettings>(contentStream, options);

                        // A file containing the JSON literal null deserializes to null and is
                        // treated as unreadable.
                        if (data is null)
                        {
                            return new UnreadableApplicationSettings();
                        }

                        if (logContent)
                        {
                            _logger.LogInformation("Settings loaded:\n{Settings}", fileContent);
                        }

                        return data;
                    }
                }
            }
        }
        catch (JsonException ex)
        {
            _exceptionHandler.HandleAsWarning(ex);

            return new UnreadableApplicationSettings();
        }
    }

    public async Task SaveAppSettings(ApplicationSettings applicationSettings)
    {
        try
        {
            using (await _appSettingsSemaphore.LockAsync())
            {
                // Indented output keeps the file readable for people who edit it by hand.
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,

                    //reason for using string enumeration - to have a human friendly format inside the settings file
                    Converters = { new JsonStringEnumConverter() },
                };

                // Serialize into a buffered stream first so the write to disk is the second
                // half of a single critical section. Holding the lock across the actual file
                // write avoids racing the file watcher and any other settings readers.
                await using var buffer = new MemoryStream();
                await _jsonWrapper.SerializeAsync(buffer, applicationSettings, options);
                await _fileOperationWrapper.WriteAllBytesDurablyAsync(
                    AppSettingsConstants.APPS_SETTINGS_PATH,
                    buffer.ToArray());
            }

            _logger.LogInformation("Updated app settings");
        }
        catch (Exception ex)
        {
            // Save failures are reported as warnings and not rethrown, so callers cannot tell
            // whether the file was written.
            _exceptionHandler.HandleAsWarning(ex);
        }
    }
}
