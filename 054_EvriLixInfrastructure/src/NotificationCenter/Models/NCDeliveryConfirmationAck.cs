/*
 * Carries a notification's message id, serialized as message_id, to acknowledge its delivery.
 */
using Newtonsoft.Json;

namespace EvriLix.Infrastructure.NotificationCenter.Models;

public class NCDeliveryConfirmationAck
{
    public NCDeliveryConfirmationAck(string messageId)
    {
        MessageId = messageId;
    }

    [JsonProperty("message_id")]
    public string MessageId { get; set; }
}
