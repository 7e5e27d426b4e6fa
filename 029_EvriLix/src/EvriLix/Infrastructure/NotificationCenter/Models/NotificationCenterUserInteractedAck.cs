/*
 * Acknowledgement reporting a user's interaction with one message; required members force
 * initializers to set both message_id and track_type.
 */
using System.Text.Json.Serialization;

using EvriLix.Infrastructure.NotificationCenter.Enums;

namespace EvriLix.Infrastructure.NotificationCenter.Models;

internal class NotificationCenterUserInteractedAck
{
    [JsonPropertyName("message_id")]
    public required string MessageId { get; init; }
    [JsonPropertyName("track_type")]
    public required NotificationInteractionType TrackType { get; init; }
}
