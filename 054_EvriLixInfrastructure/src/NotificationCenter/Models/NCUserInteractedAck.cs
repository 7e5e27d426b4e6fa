/*
 * Acknowledgement body naming a message and how the user interacted with it. The interaction
 * enum's member name is lowercased into track_type, so a member named Opened would be sent as
 * "opened".
 */
using Newtonsoft.Json;
using EvriLix.Infrastructure.NotificationCenter.Enums;

namespace EvriLix.Infrastructure.NotificationCenter.Models;

public class NCUserInteractedAck
{
	public NCUserInteractedAck(string messageId, NotificationInteractionEnum interactionType)
	{
		MessageId = messageId;
		TrackType = interactionType.ToString().ToLower();
	}

	[JsonProperty("message_id")]
	public string MessageId { get; set; }

	[JsonProperty("track_type")]
	public string TrackType { get; set; }
}
