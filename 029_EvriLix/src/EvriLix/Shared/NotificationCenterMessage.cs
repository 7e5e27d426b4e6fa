/*
 * Describes the JSON shape of a notification-center message. The outer object wraps a user-facing
 * notification (title, body, actions) and a data part. The data part holds an event, made of a
 * typed kind plus attributes, and metadata with the message ID, ack flag and target. One
 * Attributes type serves every event kind, so only the fields a given kind sends are filled and
 * the rest stay null.
 */
using EvriLix.Shared.Core;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Enums.Mqtt;
using EvriLix.Shared.Core.JsonConverters;

namespace EvriLix.Shared;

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
	public required NotificationCenterData Data { get; init; }
}

internal class NotificationCenterData
{
	[JsonPropertyName("event")]
	public required Event Event { get; init; }

	[JsonPropertyName("metadata")]
	public required Metadata Metadata { get; init; }
}

internal class Event
{
	/// <summary>
	/// The event kind is read from its string form through JsonStringEnumMemberConverter.
	/// Attributes.Type is a separate plain string inside the attributes object.
	/// </summary>
	[JsonPropertyName("type")]
	[JsonConverter(typeof(JsonStringEnumMemberConverter<NotificationCenterEventType>))]
	public NotificationCenterEventType Type { get; init; }

	[JsonPropertyName("attributes")]
	public required Attributes Attributes { get; init; }
}

internal class Attributes
{
	/// <summary>
	/// Apart from SentAt, every attribute is nullable, because each event kind sends only its own
	/// subset.
	/// </summary>
	[JsonPropertyName("identity_id")]
	public Guid? IdentityId { get; init; }

	[JsonPropertyName("sent_at")]
	public required DateTime SentAt { get; init; }

	[JsonPropertyName("action")]
	public string? Action { get; set; }

	[JsonPropertyName("locker_id")]
	public Guid? LockerId { get; set; }

	// FILE EVENTS
	[JsonPropertyName("item_id")]
	public Guid? ItemId { get; init; }

	[JsonPropertyName("item_ids")]
	public Guid[]? ItemIds { get; set; }

	// ACCUSER EVENTS
	[JsonPropertyName("user_id")]
	public int? UserId { get; set; }

	[JsonPropertyName("user_email")]
	public string? UserEmail { get; set; }

	[JsonPropertyName("group_title")]
	public string? GroupTitle { get; set; }

	[JsonPropertyName("platform")]
	public string? Platform { get; set; }

	// BACKUP EVENTS
	[JsonPropertyName("user_ids")]
	public int[]? UserIds { get; set; }

	// ALERT EVENT
	[JsonPropertyName("type")]
	public string? Type { get; set; }
}

internal class Metadata
{
	[JsonPropertyName("message_id")]
	public required string MessageId { get; init; }

	/// <summary>
	/// Acked and TargetUid are required, so deserialization fails when either is absent.
	/// </summary>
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
	/// Actions is required, but an empty JSON array still satisfies it.
	/// </summary>
	[JsonPropertyName("actions")]
	public required NotificationCenterAction[] Actions { get; init; }
}

internal class NotificationCenterAction
{
	[JsonPropertyName("name")]
	public required string Name { get; init; }

	[JsonPropertyName("url")]
	public required string Url { get; init; }
}
