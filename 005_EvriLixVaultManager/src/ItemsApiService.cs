/*
 * Wraps the backend's item endpoints over HTTP. Reads fetch one item by id, with or without secret
 * fields, or page through a filtered item list until the reported page count is reached. Writes
 * serialize the request to JSON and send it. Update and delete also carry a Unix-seconds timestamp
 * header, and only update enforces a size limit. A failed write whose error body carries code 3070
 * in normal mode switches the app to migration mode and requests a restart, and the error is then
 * swallowed. A JSON parse failure is reported as critical and rethrown.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Create;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Get;
using EvriLix.VaultManager.Models.Get.WithoutValues;
using EvriLix.VaultManager.Models.Update;
using EvriLix.Api.Utility;

namespace EvriLix.VaultManager;

internal class ItemsApiService : IItemsApiService
{
    private readonly BackendHttpClient _httpClient;
    private readonly IExceptionHandler<ItemsApiService> _exceptionHandler;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IAppRestarter _appRestarter;
    private readonly ILogger<ItemsApiService> _logger;

    /// <summary>
    /// Computed on first use from app settings and runtime information, then cached for this
    /// instance's lifetime, so later setting changes are not seen.
    /// </summary>
    private readonly Lazy<long> _maxTreeUpdateRequestSize;

    public ItemsApiService(
        BackendHttpClient httpClient,
        IAppSettingsRepository appSettings,
        IRuntimeInformation runtimeInformation,
        IExceptionHandler<ItemsApiService> exceptionHandler,
        IAppRestarter appRestarter,
        ILogger<ItemsApiService> logger)
    {
        _httpClient = httpClient;
        _exceptionHandler = exceptionHandler;
        _appSettingsRepository = appSettings;
        _appRestarter = appRestarter;
        _logger = logger;

        _maxTreeUpdateRequestSize = new Lazy<long>(
            () =>
            {
                // The setting is in megabytes. For example, 55.5 becomes 58,195,968 bytes, and the
                // cast drops any fraction. In production the value is clamped to
                // 52,428,800–62,914,560 bytes, so a setting of 100 gives 62,914,560 and a setting
                // of 10 gives 52,428,800. Outside production it is used as is, so a setting of 0
                // rejects every update, even an empty array ("[]", length 2).
                var appDefinedLimitByte = (long)(appSettings.GetMaxTreeUpdateRequestSizeMb() * 1024 * 1024);
                return runtimeInformation.IsProd()
                    ? Math.Clamp(appDefinedLimitByte, 50 * 1024 * 1024, 60 * 1024 * 1024)
                    : appDefinedLimitByte;
            });
    }

    public async Task<BackendItemWithSecrets> GetItemWithSecretsById(Guid itemId)
    {
        var request = new GetSingleItemRequest
        {
            IncludeSecretFields = true,
        };
        var relativeUrl = $"v2/users/identities/items/{itemId}";
        // Both single-item reads use the same URL and differ only in the IncludeSecretFields query
        // parameter.
        var urlWithParams = UrlQueryBuilder.GetUrlWithParams(relativeUrl, request);

        using var response = await _httpClient.GetAsync(urlWithParams);
        // Only JSON errors are caught below. HTTP failures from this call reach the caller
        // unchanged.
        await response.EnsureSuccessStatusCodeWithErrorBody();

        try
        {
            return await response.Content.FromJsonToObject<BackendItemWithSecrets>();
        }
        catch (JsonException ex)
        {
            // The failure is reported, and the rethrow still hands the caller the original
            // JsonException.
            _exceptionHandler.HandleAsCritical(ex, "Could not deserialize item");
            throw;
        }
    }

    public async Task<BackendItem> GetItemById(Guid itemId)
    {
        var request = new GetSingleItemRequest
        {
            IncludeSecretFields = false,
        };
        var relativeUrl = $"v2/users/identities/items/{itemId}";
        var urlWithParams = UrlQueryBuilder.GetUrlWithParams(relativeUrl, request);

        using var response = await _httpClient.GetAsync(urlWithParams);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        try
        {
            return await response.Content.FromJsonToObject<BackendItem>();
        }
        catch (JsonException ex)
        {
            _exceptionHandler.HandleAsCritical(ex, "Could not deserialize item");
            throw;
        }
    }

    /// <summary>
    /// The do-while always fetches page 1, then reads the page count from each response. If Pages
    /// is 3, pages 1, 2 and 3 are fetched and their items concatenated in order. If Pages is 0 or
    /// 1, only page 1 is fetched. totalPages is definitely assigned because the catch block always
    /// rethrows.
    /// </summary>
    public async Task<BackendItemWithSecrets[]> GetItems(ItemType[] types, Guid identityId)
    {
        var allItems = new List<BackendItemWithSecrets>();
        int currentPage = 1;
        int totalPages;

        do
        {
            var request = new GetItemsRequest
            {
                ItemType = types,
                IdentityId = identityId,
                WithDeletedItems = Convert.ToInt32(false),
                WithSecrets = true,
                WithValue = true,
                Page = currentPage,
            };

            string relativeUrl = "v2/users/identities/items";
            string urlWithParams = UrlQueryBuilder.GetUrlWithParams(relativeUrl, request);

            using var response = await _httpClient.GetAsync(urlWithParams);
            await response.EnsureSuccessStatusCodeWithErrorBody();

            try
            {
                var itemsResponse = await response.Content.FromJsonToObject<BackendItemsResponse>();
                allItems.AddRange(itemsResponse.Items);
                totalPages = itemsResponse.Pages;
            }
            catch (JsonException ex)
            {
                _exceptionHandler.HandleAsCritical(ex, "Could not deserialize items");
                throw;
            }

            currentPage++;
        }
        while (currentPage <= totalPages);

        return allItems.ToArray();
    }

    /// <summary>
    /// Uses the same paging loop as GetItems but asks for neither secrets nor values, and parses a
    /// response type without values.
    /// </summary>
    public async Task<BackendItemWithoutValue[]> GetItemsWithoutValues(ItemType[] types, Guid identityId)
    {
        var allItems = new List<BackendItemWithoutValue>();
        int currentPage = 1;
        int totalPages;

        do
        {
            var request = new GetItemsRequest
            {
                ItemType = types,
                IdentityId = identityId,
                WithDeletedItems = Convert.ToInt32(false),
                WithSecrets = false,
                WithValue = false,
                Page = currentPage,
            };

            string relativeUrl = "v2/users/identities/items";
            string urlWithParams = UrlQueryBuilder.GetUrlWithParams(relativeUrl, request);

            using var response = await _httpClient.GetAsync(urlWithParams);
            await response.EnsureSuccessStatusCodeWithErrorBody();

            try
            {
                var itemsResponse = await response.Content.FromJsonToObject<BackendItemsWithoutValuesResponse>();
                allItems.AddRange(itemsResponse.Items);
                totalPages = itemsResponse.Pages;
            }
            catch (JsonException ex)
            {
                _exceptionHandler.HandleAsCritical(ex, "Could not deserialize items");
                throw;
            }

            currentPage++;
        }
        while (currentPage <= totalPages);

        return allItems.ToArray();
    }

    public async Task UpdateItems(
        IEnumerable<ItemUpdateRequest> items,
        DateTimeOffset timestamp)
    {
        string requestJson = await items.FromObjectToJson();

        // The check uses the JSON string's character count and runs before any request is built,
        // so an oversized batch is never sent.
        if (requestJson.Length > _maxTreeUpdateRequestSize.Value)
        {
            throw new TreeUpdateExceededSizeException(
                $"Attempted to update {items.Count()} items, size: {requestJson.Length}, max size: {_maxTreeUpdateRequestSize.Value}");
        }

        using var message = new HttpRequestMessage(HttpMethod.Put, "v3/users/identities/items");
        message.Content = new StringContent(requestJson, new MediaTypeHeaderValue("application/json"));
        // ToUnixTimeSeconds drops sub-second precision from the timestamp.
        message.Headers.Add("X-Authorization-Timestamp", timestamp.ToUnixTimeSeconds().ToString());

        try
        {
            using var response = await _httpClient.SendAsync(message);
            await response.EnsureSuccessStatusCodeWithErrorBody();
        }
        catch (HttpRequestException ex)
        {
            // When the migration case is handled, the method returns normally even though the
            // update was not applied.
            if (!await TryHandleMigrationError(ex))
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Unlike update and delete, create sends no timestamp header and has no size check.
    /// </summary>
    public async Task CreateItems(ItemCreateRequest[] items)
    {
        string requestJson = await items.FromObjectToJson();

        using var message = new HttpRequestMessage(HttpMethod.Post, "v2/users/identities/items");
        message.Content = new StringContent(requestJson, new MediaTypeHeaderValue("application/json"));

        try
        {
            using var response = await _httpClient.SendAsync(message);
            await response.EnsureSuccessStatusCodeWithErrorBody();
        }
        catch (HttpRequestException ex)
        {
            if (!await TryHandleMigrationError(ex))
            {
                throw;
            }
        }
    }

    public async Task DeleteItems(ItemDeleteRequest[] items, DateTimeOffset timestamp)
    {
        string requestJson = await items.FromObjectToJson();

        using var message = new HttpRequestMessage(HttpMethod.Delete, "v3/users/identities/items");
        message.Content = new StringContent(requestJson, new MediaTypeHeaderValue("application/json"));
        message.Headers.Add("X-Authorization-Timestamp", timestamp.ToUnixTimeSeconds().ToString());

        try
        {
            using var response = await _httpClient.SendAsync(message);
            await response.EnsureSuccessStatusCodeWithErrorBody();
        }
        catch (HttpRequestException ex)
        {
            if (!await TryHandleMigrationError(ex))
            {
                throw;
            }
        }
    }

    private async Task<bool> TryHandleMigrationError(HttpRequestException ex)
    {
        // Returns false, so the caller rethrows, unless all three conditions hold. The error body
        // must be present as a string under Data["RequestErrorBody"], the app must be in normal
        // mode, and the body must contain the exact text "code":3070. A body written as "code":
        // 3070, with a space, does not match.
        if (ex.Data["RequestErrorBody"] is not string errorResponseJson ||
            AppModeReader.GetAppMode() != AppRuntimeMode.NormalMode ||
            !errorResponseJson.Contains(@"""code"":3070"))
        {
            return false;
        }

        _logger.LogWarning(
            ex,
            "Received error 3070 (item migration required), switching to migration mode");

        // The new mode is persisted before the restart is requested.
        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.MigrationMode);
        _appRestarter.RequestRestart();

        return true;
    }
}
