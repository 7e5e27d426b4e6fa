/*
 * Builds the user properties attached to analytics events: the application version, a fixed
 * windows platform, whether a current user exists, and a country code. The country code is fetched
 * from the API service and cached in _geoId. The semaphore lets only one caller fetch at a time,
 * and once the cache is filled, later calls return it without taking the lock. A failed fetch is
 * logged at debug level and reported as Undefined. The cache stays empty after a failure, so the
 * next call tries again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;

namespace EvriLix.Analytics;

internal class AnalyticsUserPropertiesProvider : IAnalyticsUserPropertiesProvider
{
    private const string UNDEFINED = "Undefined";

    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IAnalyticsApiService _analyticsApiService;
    private readonly IExceptionHandler<AnalyticsUserPropertiesProvider> _exceptionHandler;
    private readonly IRuntimeInformation _runtimeInformation;
    private readonly ILogger<AnalyticsUserPropertiesProvider> _logger;
    private readonly SemaphoreSlim _semaphoreSlim = new(1, 1);

    private string _geoId = string.Empty;

    #region Initialisation

    public AnalyticsUserPropertiesProvider(ICurrentUserProvider currentUserProvider, IExceptionHandler<AnalyticsUserPropertiesProvider> exceptionHandler, IAnalyticsApiService analyticsApiService, IRuntimeInformation runtimeInformation, ILogger<AnalyticsUserPropertiesProvider> logger)
    {
        _currentUserProvider = currentUserProvider;
        _exceptionHandler = exceptionHandler;
        _analyticsApiService = analyticsApiService;
        _runtimeInformation = runtimeInformation;
        _logger = logger;
    }

    #endregion

    public async Task<UserProperties> GetUserProperties()
    {
        var userProperties = new UserProperties
        {
            ApplicationVersion = new StringObject
            {
                Value = ResolveVersionString(),
            },
            Platform = new StringObject
            {
                Value = "windows",
            },
            IsAuthenticated = new StringObject
            {
                Value = (_currentUserProvider.User is not null).ToString(),
            },
            GeoId = new StringObject
            {
                Value = await GetGeoId(),
            },
        };

        return userProperties;
    }

    /// <summary>
    /// For a release-candidate runtime, version 1.2.0 becomes "1.2.0-RC"; otherwise the plain
    /// version string is used.
    /// </summary>
    private string ResolveVersionString() => _runtimeInformation.IsRC() ? $"{CoreSettings.Version}-RC" : CoreSettings.Version!.ToString()!;

    private async Task<string> GetGeoId()
    {
        if (!string.IsNullOrEmpty(_geoId))
            return _geoId;

        await _semaphoreSlim.WaitAsync();

        try
        {
            // This is checked again after the lock is taken, because another caller may have
            // filled the cache while this one waited.
            if (!string.IsNullOrEmpty(_geoId))
                return _geoId;

            // An empty country code is stored but fails the checks above, so the lookup repeats on
            // later calls.
            _geoId = (await _analyticsApiService.GetCountryCode()).CountryCode;

            return _geoId;
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Failed to get the location insights for the user. The location will appear as \"Undefined\"");

            return UNDEFINED;
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }
}
