/*
 * Acknowledgement body that echoes a message ID under "message_id".
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared;

internal class NotificationCenterDeliveryConfirmationAck
{
	[JsonPropertyName("message_id")]
	public required string MessageId { get; init; }
}
