/*
 * Builds the user properties sent with analytics events from the app version, a fixed windows
 * platform, whether a current user is present, and a country code. The country code is fetched
 * from the analytics API service and cached in a field; a one-slot semaphore with a second check
 * inside it keeps concurrent callers from fetching it twice. If the fetch fails, the failure is
 * logged at debug level and Undefined is returned without caching, so the next call tries again.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Analytics.Contracts;
using EvriLix.Analytics.Models.Requests;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core;
using ApplicationSettingsProvider = EvriLix.Shared.Core.ApplicationSettings;
using ICurrentUserProvider = EvriLix.Shared.Contracts.ICurrentUserProvider;

namespace EvriLix.Analytics.Services;

internal class AnalyticsUserPropertiesProvider : IAnalyticsUserPropertiesProvider
{
    /// <summary>
    /// Geo id returned when the lookup fails; it is never stored in _geoId.
    /// </summary>
    private const string UNDEFINED = "Undefined";

    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IAnalyticsApiService _analyticsApiService;
    private readonly IExceptionHandler<AnalyticsUserPropertiesProvider> _exceptionHandler;
    private readonly IRuntimeInformation _runtimeInformation;
    private readonly ILogger<AnalyticsUserPropertiesProvider> _logger;
    /// <summary>
    /// Empty means not fetched yet; it holds the country code after the first successful lookup.
    /// </summary>
    private string _geoId = string.Empty;

    /// <summary>
    /// Initial and maximum count of one, so only one lookup runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    public AnalyticsUserPropertiesProvider(
        ICurrentUserProvider currentUserProvider,
        IExceptionHandler<AnalyticsUserPropertiesProvider> exceptionHandler,
        IAnalyticsApiService analyticsApiService,
        IRuntimeInformation runtimeInformation,
        ILogger<AnalyticsUserPropertiesProvider> logger)
    {
        _currentUserProvider = currentUserProvider;
        _exceptionHandler = exceptionHandler;
        _analyticsApiService = analyticsApiService;
        _runtimeInformation = runtimeInformation;
        _logger = logger;
    }

    public async Task<UserProperties> GetUserProperties()
    {
        // IsAuthenticated becomes True or False through bool.ToString, depending on whether the
        // current user is null.
        return new UserProperties()
        {
            ApplicationVersion = new StringObject() { Value = ResolveVersionString() },
            Platform = new StringObject() { Value = "windows" },
            IsAuthenticated = new StringObject() { Value = (_currentUserProvider.User != null).ToString() },
            GeoId = new StringObject() { Value = await GetGeoId() },
        };
    }

    // We need to append the RC when we are on a release candidate version.
    private string ResolveVersionString()
    {
        // Example: version 1.2.3 gives 1.2.3-RC on a release candidate and 1.2.3 otherwise.
        return !_runtimeInformation.IsRC()
            ? ApplicationSettingsProvider.CoreSettings.Version.ToString()
            : $"{ApplicationSettingsProvider.CoreSettings.Version}-RC";
    }

    private async Task<string> GetGeoId()
    {
        // Fast path that skips the lock once a code is cached.
        if (!string.IsNullOrEmpty(_geoId))
        {
            return _geoId;
        }

        await _semaphoreSlim.WaitAsync();
        try
        {
            // Checked again because another caller may have stored the code while this one waited.
            if (!string.IsNullOrEmpty(_geoId))
            {
                return _geoId;
            }

            var ipInsights = await _analyticsApiService.GetCountryCode();

            _geoId = ipInsights.CountryCode;

            return _geoId;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to get the location insights for the user. The location will appear as \"Undefined\"");

            // Not updating the _geoId value will cause us to try and get the ip location insights information every time GetUserProperties is called
            return UNDEFINED;
        }
        finally
        {
            // Runs on every path, including the early return inside the lock and the failure path.
            _semaphoreSlim.Release();
        }
    }
}
