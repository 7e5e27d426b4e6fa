/*
 * Carries one batch of notification events with its category, aggregation key and burst total.
 */
using System.Collections.Generic;

namespace EvriLix.Shared.Data;

public sealed record NotificationBatch(
    NotificationCategory Category,
    string AggregationKey,
    IReadOnlyList<NotificationEvent> Events,
    int BurstTotal);
