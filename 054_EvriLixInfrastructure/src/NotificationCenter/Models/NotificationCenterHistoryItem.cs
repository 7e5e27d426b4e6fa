/*
 * A stored history entry identified only by its message id, which is written as message_id in the
 * history JSON file.
 */
using Newtonsoft.Json;

namespace EvriLix.Infrastructure.NotificationCenter.Models;

public class NotificationCenterHistoryItem
{
    public NotificationCenterHistoryItem(string messageId)
    {
        MessageId = messageId;
    }

    [JsonProperty("message_id")]
    public string MessageId { get; set; }
}
