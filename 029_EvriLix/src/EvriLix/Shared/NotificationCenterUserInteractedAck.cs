/*
 * Acknowledgement body that pairs a message ID with the kind of user interaction.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Enums.Mqtt;

namespace EvriLix.Shared;

internal class NotificationCenterUserInteractedAck
{
	[JsonPropertyName("message_id")]
	public required string MessageId { get; init; }

	[JsonPropertyName("track_type")]
	public required NotificationInteractionType TrackType { get; init; }
}
