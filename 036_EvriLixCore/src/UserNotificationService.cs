/*
 * Turns published notification events into toasts. Publish finds the composer for the event's
 * category and hands the event to the batcher with that composer's policy. Batches observed on the
 * time provider reach OnBatch, which composes a request and shows it under a per-category group
 * and a tag chosen by the collapse scope. Suspend blocks new events and clears every registered
 * category.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using R3;

namespace EvriLix.Core;

/// <summary>
/// Composes batches produced by <see cref="INotificationBatcher"/> into Windows toasts via the appropriate <see cref="INotificationComposer"/>
/// and tags them by the composer's <see cref="NotificationPolicy.CollapseScope"/>.
/// </summary>
internal sealed class UserNotificationService : IUserNotificationService
{
    /// <summary>
    /// The group name is this prefix plus the lower-cased category, so category Sync gives
    /// "nl_sync".
    /// </summary>
    private const string GROUP_PREFIX = "nl_";

    // Up to 16 hex chars (which equals 8 bytes) is a safe Windows tags length
    private const int TAG_KEY_HASH_LENGTH = 16;

    private readonly INotificationBatcher _batcher;
    private readonly IReadOnlyDictionary<NotificationCategory, INotificationComposer> _composers;
    private readonly IToastPresenter _toastPresenter;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<UserNotificationService> _logger;
    private readonly IExceptionHandler<UserNotificationService> _exceptionHandler;

    private bool _initialized;
    private volatile bool _suspended;

    public UserNotificationService(
        INotificationBatcher batcher,
        INotificationComposer[] composers,
        IToastPresenter toastPresenter,
        ITimeProvidersSource timeProvidersSource,
        ILogger<UserNotificationService> logger,
        IExceptionHandler<UserNotificationService> exceptionHandler)
    {
        _batcher = batcher;
        // ToDictionary throws on a duplicate category, so at most one composer per category can be
        // registered.
        _composers = composers.ToDictionary(c => c.Category);
        _toastPresenter = toastPresenter;
        _timeProvider = timeProvidersSource.Default;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public void Init()
    {
        // The flag is cleared before the initialized check, so a later Init call resumes the
        // service after Suspend.
        _suspended = false;
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        // Subscribing only on the first call keeps a repeated Init from delivering each batch
        // twice.
        _batcher.Batches.ObserveOn(_timeProvider).SubscribeHandled(OnBatch, _exceptionHandler);
    }

    public void Publish(NotificationEvent notificationEvent)
    {
        // Events published while suspended are dropped, not queued, so none of them are shown
        // after resuming.
        if (_suspended)
        {
            return;
        }

        if (!_composers.TryGetValue(notificationEvent.Category, out var composer))
        {
            _logger.LogWarning("No notification composer registered for category {Category}; event dropped.", notificationEvent.Category);
            return;
        }

        _batcher.Add(notificationEvent, composer.Policy);
    }

    public void ClearCategory(NotificationCategory category)
    {
        _batcher.Clear(category);
        // Removing the group also takes this category's already shown toasts out of the Action
        // Center, not only the pending events.
        _toastPresenter.RemoveGroup(GetGroup(category));
    }

    public void Suspend()
    {
        _suspended = true;
        // The flag is set first so that no new event refills the batcher while each category is
        // cleared.
        foreach (var category in _composers.Keys)
        {
            ClearCategory(category);
        }
    }

    private void OnBatch(NotificationBatch batch)
    {
        // The volatile flag is read again on delivery, so a batch already in flight when Suspend
        // ran is discarded.
        if (_suspended)
        {
            return;
        }

        if (!_composers.TryGetValue(batch.Category, out var composer))
        {
            return;
        }

        var request = composer.Compose(batch);
        // A composer returns null when it has nothing to show, for example when its source has
        // emptied before the window flushed. This is logged, not treated as an error.
        if (request is null)
        {
            _logger.LogInformation("Composer suppressed the {Category} toast for a batch of {EventCount} event(s)", batch.Category, batch.Events.Count);
            return;
        }

        var group = GetGroup(batch.Category);
        var tag = GetTag(group, batch.AggregationKey, composer.Policy.CollapseScope);
        _logger.LogInformation("Showing {Category} toast with tag {Tag}: {EventCount} event(s) in batch, {BurstTotal} in burst",
            batch.Category, tag, batch.Events.Count, batch.BurstTotal);
        _toastPresenter.Show(request, tag, group, composer.Policy.ExpiresOnReboot, composer.Policy.Expiration);
    }

    private static string GetGroup(NotificationCategory category) => $"{GROUP_PREFIX}{category}".ToLowerInvariant();

    private static string GetTag(string group, string aggregationKey, ToastCollapseScope collapseScope)
    {
        // With category scope or an empty key, the tag is the bare group, so each new toast
        // replaces the previous one. Otherwise each aggregation key gets its own tag within the
        // group.
        if (collapseScope == ToastCollapseScope.Category || aggregationKey.Length == 0)
        {
            return group;
        }

        // Windows caps the tag at 64 chars, so the arbitrary aggregation key is hashed to a short, safe value
        var digest = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(aggregationKey)));
        // This keeps the first 16 hex characters of the SHA-256 digest. For example, "nl_sync_"
        // plus 16 characters gives a 24-character tag.
        return $"{group}_{digest[..TAG_KEY_HASH_LENGTH]}";
    }
}
