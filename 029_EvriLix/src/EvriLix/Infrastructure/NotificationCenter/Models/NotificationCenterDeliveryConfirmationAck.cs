/*
 * Acknowledgement naming a delivered message; its identifier serializes under the JSON key
 * message_id.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Infrastructure.NotificationCenter.Models;

internal class NotificationCenterDeliveryConfirmationAck
{
    [JsonPropertyName("message_id")]
    public required string MessageId { get; init; }
}
