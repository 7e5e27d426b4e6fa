/*
 * Acknowledgement payload that pairs a message id with the kind of user interaction. Its enum form
 * depends on serializer options, because no converter is attached.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Enums.Mqtt;

namespace EvriLix.Shared.Models.Mqtt;

internal class NotificationCenterUserInteractedAck
{
    [JsonPropertyName("message_id")]
    public required string MessageId { get; init; }

    [JsonPropertyName("track_type")]
    public required NotificationInteractionType TrackType { get; init; }
}
