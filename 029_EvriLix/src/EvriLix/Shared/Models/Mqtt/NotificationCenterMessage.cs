/*
 * Deserializes a notification-center message as a nested tree. The message holds the user-visible
 * notification, with a title, a body and actions, plus data. The data splits into an event, made
 * of a type and attributes, and metadata, made of a message id, an acked flag and a target uid.
 * Every object and its required members must be present, or deserialization fails.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Enums.Mqtt;

namespace EvriLix.Shared.Models.Mqtt;

internal class NotificationCenterMessage
{
    [JsonPropertyName("message")]
    public required Message Message { get; init; }
}

internal class Message
{
    [JsonPropertyName("notification")]
    public required Notification UserNotification { get; init; }

    [JsonPropertyName("data")]
    public required Data Data { get; init; }
}

internal class Data
{
    [JsonPropertyName("event")]
    public required Event Event { get; init; }

    [JsonPropertyName("metadata")]
    public required Metadata Metadata { get; init; }
}

internal class Event
{
    /// <summary>
    /// The custom converter reads the enum from its string member values. Type is not required, so
    /// a missing "type" leaves the enum's default value.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumMemberConverter<NotificationCenterEventType>))]
    [JsonPropertyName("type")]
    public NotificationCenterEventType Type { get; init; }

    [JsonPropertyName("attributes")]
    public required Attributes Attributes { get; init; }
}

/// <summary>
/// This is one shared bag for every event type. Only SentAt is required, and every other key is
/// nullable and stays null when absent.
/// </summary>
internal class Attributes
{
    [JsonPropertyName("identity_id")]
    public Guid? IdentityId { get; init; }

    [JsonPropertyName("sent_at")]
    public required DateTime SentAt { get; init; }

    [JsonPropertyName("item_id")]
    public Guid? ItemId { get; init; }

    [JsonPropertyName("action")]
    public string? Action { get; set; }

    [JsonPropertyName("locker_id")]
    public Guid? LockerId { get; set; }

    [JsonPropertyName("item_ids")]
    public Guid[]? ItemIds { get; set; }

    [JsonPropertyName("user_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("user_email")]
    public string? UserEmail { get; set; }

    [JsonPropertyName("group_title")]
    public string? GroupTitle { get; set; }

    [JsonPropertyName("platform")]
    public string? Platform { get; set; }

    [JsonPropertyName("user_ids")]
    public int[]? UserIds { get; set; }

    /// <summary>
    /// This plain string "type" is separate from the Event.Type enum above.
    /// </summary>
    [JsonPropertyName("type")]
    public string? Type { get; set; }
}

internal class Metadata
{
    [JsonPropertyName("message_id")]
    public required string MessageId { get; init; }

    [JsonPropertyName("acked")]
    public required bool Acked { get; init; }

    [JsonPropertyName("target_uid")]
    public required string TargetUid { get; init; }
}

internal class Notification
{
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    [JsonPropertyName("body")]
    public required string Body { get; init; }

    /// <summary>
    /// This is required, so the key must exist, though an empty array still satisfies it.
    /// </summary>
    [JsonPropertyName("actions")]
    public required Action[] Actions { get; init; }
}

/// <summary>
/// Inside this namespace the name Action resolves to this class and hides System.Action, so code
/// here must qualify the delegate.
/// </summary>
internal class Action
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }
}
