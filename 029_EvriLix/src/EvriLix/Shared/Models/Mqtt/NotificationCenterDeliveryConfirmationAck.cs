/*
 * Acknowledgement payload that carries only a notification-center message identifier.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Mqtt;

internal class NotificationCenterDeliveryConfirmationAck
{
    [JsonPropertyName("message_id")]
    public required string MessageId { get; init; }
}
