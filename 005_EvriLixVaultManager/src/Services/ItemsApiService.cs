/*
 * Talks to the backend items endpoints: fetches single items or all pages of items for an
 * identity, and sends batched create, update and delete requests as JSON. Reads use the v2 path,
 * while update and delete use the v3 path and carry the caller's timestamp in a header.
 * Deserialization failures are reported as critical and rethrown. When a write fails with the
 * backend's item-migration error code and the app is in normal mode, it is switched to migration
 * mode and asked to restart, and the failure is swallowed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Enums;
using EvriLix.VaultManager.Models.Create;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Get;
using EvriLix.VaultManager.Models.Get.WithoutValues;
using EvriLix.VaultManager.Models.Update;
using BackendHttpClient = EvriLix.Shared.Services.ApiClient.Clients.BackendHttpClient;

namespace EvriLix.VaultManager.Services;

internal class ItemsApiService : IItemsApiService
{
    internal const string ItemEndpoint = "v2/users/identities/items";
    private const string ItemEndpointV3 = "v3/users/identities/items";

    /// <summary>
    /// Matched as a plain substring of the error response body rather than by parsing the JSON.
    /// </summary>
    private const string AppsItemsMigrationErrorCode = "\"code\":3070";

    private readonly BackendHttpClient _httpClient;
    private readonly IExceptionHandler<ItemsApiService> _exceptionHandler;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IAppRestarter _appRestarter;
    private readonly ILogger<ItemsApiService> _logger;
    /// <summary>
    /// Computed once, on the first UpdateItems call, then reused for the lifetime of this instance.
    /// </summary>
    private readonly Lazy<long> _maxTreeUpdateRequestSize;

    public ItemsApiService(BackendHttpClient httpClient, IAppSettingsRepository appSettings, IRuntimeInformation runtimeInformation,
        IExceptionHandler<ItemsApiService> exceptionHandler, IAppRestarter appRestarter, ILogger<ItemsApiService> logger)
    {
        _httpClient = httpClient;
        _exceptionHandler = exceptionHandler;
        _appSettingsRepository = appSettings;
        _appRestarter = appRestarter;
        _logger = logger;
        _maxTreeUpdateRequestSize = new(() =>
        {
            // The setting is in megabytes; for example 10 becomes 10485760 bytes, and 0.5 becomes
            // 524288 after truncation to long.
            long maxSize = (long)(appSettings.GetMaxTreeUpdateRequestSizeMb() * 1048576); // 1048576 bytes in 1MB
            if (runtimeInformation.IsProd())
            {
                // In production the limit is held between 50 MB and 60 MB: a 10 MB setting becomes
                // 52428800 and a 75 MB setting (78643200) becomes 62914560; other environments use
                // the setting as is.
                maxSize = Math.Clamp(maxSize, 52428800L, 62914560L); // force minimum 50 MB, maximum 60 MB
            }
            return maxSize;
        });
    }

    public async Task<BackendItemWithSecrets> GetItemWithSecretsById(Guid itemId)
    {
        // IncludeSecretFields set to true is the only difference from GetItemById and asks the
        // backend to return secret fields as well.
        string fetchItemUrl =
            $"{ItemEndpoint}/{itemId}"
            .GetUrlWithParams(new GetSingleItemRequest { IncludeSecretFields = true });

        using HttpResponseMessage response = await _httpClient.GetAsync(fetchItemUrl);

        // Non-success status codes throw from here and are not caught by the JSON handler below.
        await response.EnsureSuccessStatusCodeWithErrorBody();

        try
        {
            BackendItemWithSecrets? item = await response.Content
                .FromJsonToObject<BackendItemWithSecrets>();
            return item!;
        }
        catch (JsonException ex)
        {
            // The exception is reported as critical and then rethrown so callers still see the
            // failure.
            _exceptionHandler.HandleAsCritical(ex, "Could not deserialize item");
            throw;
        }
    }

    public async Task<BackendItem> GetItemById(Guid itemId)
    {
        string fetchItemUrl =
            $"{ItemEndpoint}/{itemId}"
            .GetUrlWithParams(new GetSingleItemRequest { IncludeSecretFields = false });

        using HttpResponseMessage response = await _httpClient.GetAsync(fetchItemUrl);

        await response.EnsureSuccessStatusCodeWithErrorBody();

        try
        {
            var item = await response.Content
                .FromJsonToObject<BackendItem>();
            return item!;
        }
        catch (JsonException ex)
        {
            _exceptionHandler.HandleAsCritical(ex, "Could not deserialize item");
            throw;
        }
    }

    public async Task<BackendItemWithSecrets[]> GetItems(ItemType[] types, Guid identityId)
    {
        var allItems = new List<BackendItemWithSecrets>();
        var currentPage = 1;
        int lastPage;

        // Pages are requested from 1 upward and the page count is re-read from each response; with
        // Pages 3 the loop fetches pages 1, 2 and 3, and with Pages 0 or 1 only page 1 is fetched
        // because the do-while always runs once.
        do
        {
            // WithDeletedItems is sent as the integer 0 rather than a boolean, while the secret
            // and value flags stay booleans.
            var itemPaginatedUrl = ItemEndpoint.GetUrlWithParams(new GetItemsRequest
            {
                ItemType = types,
                IdentityId = identityId,
                WithDeletedItems = Convert.ToInt32(false),
                WithSecrets = true,
                WithValue = true,
                Page = currentPage
            });

            using var response = await _httpClient.GetAsync(itemPaginatedUrl);
            await response.EnsureSuccessStatusCodeWithErrorBody();

            try
            {
                var items = await response.Content
                    .FromJsonToObject<BackendItemsResponse>();

                allItems.AddRange(items.Items);
                lastPage = items.Pages;
            }
            catch (JsonException ex)
            {
                _exceptionHandler.HandleAsCritical(ex, "Could not deserialize items");
                throw;
            }

            currentPage++;
        }
        while (currentPage <= lastPage);

        return allItems.ToArray();
    }

    public async Task<BackendItemWithoutValue[]> GetItemsWithoutValues(ItemType[] types, Guid identityId)
    {
        var allItems = new List<BackendItemWithoutValue>();
        var currentPage = 1;
        int lastPage;

        do
        {
            // Same paging as GetItems, but with values and secrets excluded, so the response type
            // omits them.
            var itemPaginatedUrl = ItemEndpoint.GetUrlWithParams(new GetItemsRequest
            {
                ItemType = types,
                IdentityId = identityId,
                WithDeletedItems = Convert.ToInt32(false),
                WithSecrets = false,
                WithValue = false,
                Page = currentPage
            });

            using var response = await _httpClient.GetAsync(itemPaginatedUrl);
            await response.EnsureSuccessStatusCodeWithErrorBody();

            try
            {
                var items = await response.Content
                    .FromJsonToObject<BackendItemsWithoutValuesResponse>();

                allItems.AddRange(items.Items);
                lastPage = items.Pages;
            }
            catch (JsonException ex)
            {
                _exceptionHandler.HandleAsCritical(ex, "Could not deserialize items");
                throw;
            }

            currentPage++;
        }
        while (currentPage <= lastPage);

        return allItems.ToArray();
    }

    public async Task UpdateItems(IEnumerable<ItemUpdateRequest> items, DateTimeOffset timestamp)
    {
        var updateBodyJson = await items.FromObjectToJson();

        // The limit is checked against the JSON string's character count before any request is
        // built, so an oversized batch fails with TreeUpdateExceededSizeException without touching
        // the network.
        if (updateBodyJson.Length > _maxTreeUpdateRequestSize.Value)
        {
            throw new TreeUpdateExceededSizeException($"Attempted to update {items.Count()} items, size: {updateBodyJson.Length}, max size: {_maxTreeUpdateRequestSize.Value}");
        }
        using var message = new HttpRequestMessage(HttpMethod.Put, ItemEndpointV3);

        message.Content = new StringContent(updateBodyJson, new MediaTypeHeaderValue("application/json"));
        // The timestamp is sent as whole Unix seconds.
        message.Headers.Add("X-Authorization-Timestamp", timestamp.ToUnixTimeSeconds().ToString());

        try
        {
            using var response = await _httpClient.SendAsync(message);
            await response.EnsureSuccessStatusCodeWithErrorBody();
        }
        catch (HttpRequestException ex)
        {
            // When the migration error was handled the method returns normally, so the caller
            // treats the write as finished while the app restarts.
            bool migrationErrorHandled = await TryHandleMigrationError(ex);
            if (!migrationErrorHandled)
            {
                throw;
            }
        }

    }

    [SuppressMessage("Menees.Analyzers", "MEN003:Method is too long.", Justification = "Long, but simple.")]
    public async Task CreateItems(ItemCreateRequest[] items)
    {
        // Creation posts to the v2 endpoint with no timestamp header and no size limit.
        string updateBodyJson = await items.FromObjectToJson();

        using var message = new HttpRequestMessage(HttpMethod.Post, ItemEndpoint);

        message.Content = new StringContent(updateBodyJson, new MediaTypeHeaderValue("application/json"));

        try
        {
            using var response = await _httpClient.SendAsync(message);
            await response.EnsureSuccessStatusCodeWithErrorBody();
        }
        catch (HttpRequestException ex)
        {
            bool migrationErrorHandled = await TryHandleMigrationError(ex);
            if (!migrationErrorHandled)
            {
                throw;
            }
        }

    }

    [SuppressMessage("Menees.Analyzers", "MEN003:Method is too long.", Justification = "Long, but simple.")]
    public async Task DeleteItems(ItemDeleteRequest[] items, DateTimeOffset timestamp)
    {
        // Delete uses the v3 endpoint and takes the timestamp that ItemDeleteService also used for
        // each request's action signature.
        string deleteBodyJson = await items.FromObjectToJson();

        using var request = new HttpRequestMessage(HttpMethod.Delete, ItemEndpointV3);

        request.Content = new StringContent(deleteBodyJson, new MediaTypeHeaderValue("application/json"));
        request.Headers.Add("X-Authorization-Timestamp", timestamp.ToUnixTimeSeconds().ToString());

        try
        {
            using var response = await _httpClient.SendAsync(request);
            await response.EnsureSuccessStatusCodeWithErrorBody();
        }
        catch (HttpRequestException ex)
        {
            bool migrationErrorHandled = await TryHandleMigrationError(ex);
            if (!migrationErrorHandled)
            {
                throw;
            }
        }

    }

    private async Task<bool> TryHandleMigrationError(HttpRequestException ex)
    {
        // Outside normal mode the error is left to the caller, so an app already in migration mode
        // does not switch again and restart.
        if (AppModeReader.GetAppMode() != AppRuntimeMode.Normal) // only handle this error for the default app mode
        {
            return false;
        }

        // The error body is read from the exception's Data under RequestErrorBody; a missing or
        // non-string entry gives null and the method returns false.
        var body = ex.Data["RequestErrorBody"] as string;
        if(body?.Contains(AppsItemsMigrationErrorCode) != true)
        {
            return false;
        }

        _logger.LogWarning(ex, "Received error 3070 (item migration required), switching to migration mode");
        // The mode is saved before the restart is requested so the restarted app starts in
        // migration mode.
        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.Migration);
        _appRestarter.RequestRestart();
        return true;
    }
}
