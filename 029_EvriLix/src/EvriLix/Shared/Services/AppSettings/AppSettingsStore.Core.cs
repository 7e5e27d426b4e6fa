/*
 * Loads and saves the application settings as a JSON file. GetSettings first makes sure the app
 * data directory exists, then returns defaults when the file is missing and otherwise reads it;
 * SaveAppSettings writes the file from the given object. One semaphore shared by reading and
 * saving allows one file operation at a time, and both sides use string enum names so a saved file
 * reads back the same way.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Constants;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Contracts.Wrappers.Json;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data;
using EvriLix.Shared.Models.AppSettings;

namespace EvriLix.Shared.Services.AppSettings;

internal class AppSettingsStore : IAppSettingsStore
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IJsonSerializerWrapper _jsonWrapper;
    private readonly ILogger<AppSettingsStore> _logger;
    private readonly IExceptionHandler<AppSettingsStore> _exceptionHandler;
    /// <summary>
    /// Count 1, max 1: acts as an async mutex across ReadAppSettings and SaveAppSettings.
    /// </summary>
    private readonly SemaphoreSlim _appSettingsSemaphore = new (1, 1);

    public AppSettingsStore(IFileOperationWrapper fileOperationWrapper, IJsonSerializerWrapper jsonWrapper, ILogger<AppSettingsStore> logger, IExceptionHandler<AppSettingsStore> exceptionHandler)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _jsonWrapper = jsonWrapper;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public async Task<ApplicationSettings> GetSettings()
    {
        // The directory check runs only on this read path; SaveAppSettings does not create the
        // directory itself.
        AppDataPathSafetyCheck();

        /*
         * Safety check. If there is no settings file created, it returns a default one
         */

        if (!_fileOperationWrapper.FileExists(AppSettingsConstants.APPS_SETTINGS_PATH))
        {
            _logger.LogInformation("Settings file does not exist");
            return new DefaultApplicationSettings();
        }

        return await ReadAppSettings();
    }

    private void AppDataPathSafetyCheck()
    {
        /*
         * Safety check, creates the directory if it does not exist.
         * For when the user wipes it out.
         */

        if (_fileOperationWrapper.DirectoryExists(AppConstants.APP_DATA_PATH))
        {
            return;
        }

        _logger.LogInformation("Creating app data directory");
        _fileOperationWrapper.CreateDirectory(AppConstants.APP_DATA_PATH);
    }

    private async Task<ApplicationSettings> ReadAppSettings()
    {
        try
        {
            // The file stream and reader are disposed before the lock is released, since they are
            // declared inside this block.
            using (await _appSettingsSemaphore.LockAsync())
            {
                await using var fileStream = _fileOperationWrapper.OpenRead(AppSettingsConstants.APPS_SETTINGS_PATH);
                using (var reader = new StreamReader(fileStream))
                {
                    var contents = await reader.ReadToEndAsync();
                    var jsonSerializerOptions = new JsonSerializerOptions
                    {
                        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
                        Converters = { new JsonStringEnumConverter() }
                    };

                    _logger.LogInformation("Settings loaded:\n{Settings}", contents);

                    // The text already read for logging is encoded back to UTF-8 bytes so the
                    // wrapper can deserialize from a stream; the file is read only once.
                    await using var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(contents));
                    var settings = await _jsonWrapper.DeserializeAsync<ApplicationSettings>(contentStream, jsonSerializerOptions);
                    // A file holding the JSON literal null deserializes to null, which also falls
                    // back to defaults.
                    return settings ?? new DefaultApplicationSettings();
                }
            }
        }
        catch (JsonException ex)
        {
            // can happen when app updates or manually edited file
            _exceptionHandler.HandleAsWarning(ex);
            // Only JsonException is handled here; other errors, such as file I/O failures, reach
            // the caller of GetSettings.
            return new DefaultApplicationSettings();
        }
    }

    public async Task SaveAppSettings(ApplicationSettings applicationSettings)
    {
        try
        {
            using (await _appSettingsSemaphore.LockAsync())
            {
                await using var fileStream = _fileOperationWrapper.Create(AppSettingsConstants.APPS_SETTINGS_PATH);

                var jsonSerializerOptions = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Converters = { new JsonStringEnumConverter() }
                };

                await _jsonWrapper.SerializeAsync(fileStream, applicationSettings, jsonSerializerOptions);
            }

            // Logged only when the write completed, since an exception skips it and lands in the
            // catch.
            _logger.LogInformation("Updated app settings");
        }
        catch (Exception ex)
        {
            // Save failures are passed to the handler as warnings instead of propagating from this
            // method.
            _exceptionHandler.HandleAsWarning(ex);
        }
    }
}
