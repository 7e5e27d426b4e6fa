/*
 * Describes the JSON shape of a notification-center push as nested Newtonsoft-mapped classes. A
 * message has a display part (title, body and actions) and a data part holding the event and its
 * metadata. Handlers receive the Event and read only the attributes they need, so one Attributes
 * class carries the fields of every event kind.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvriLix.Data.Enums;
using EvriLix.Infrastructure.NotificationCenter.Enums;

namespace EvriLix.Infrastructure.NotificationCenter.Models;

public class NotificationCenterPayload
{
	[JsonProperty("message")]
	public Message Message { get; set; }
}

public class Message
{
	[JsonProperty("notification")]
	public UserNotification UserNotification { get; set; }
	
	[JsonProperty("data")]
	public Data Data { get; set; }
}

public class Data
{
	[JsonProperty("event")]
	public Event Event { get; set; }

	[JsonProperty("metadata")]
	public Metadata Metadata { get; set; }
}

public class Event
{
	[JsonProperty("type")]
	public NotificationCenterEventTypeEnum Type { get; set; }
	
	[JsonProperty("attributes")]
	public Attributes Attributes { get; set; }
}

public class Attributes
{
	/// <summary>
	/// Group and share events carry ids in this list, and handlers use only its first element. Item
	/// create, update and delete events use the single item_id instead.
	/// </summary>
	[JsonProperty("item_ids")]
	public IEnumerable<Guid> ItemIds { get; set; }

	[JsonProperty("sent_at")]
	public DateTime SentAt { get; set; }

	[JsonProperty("item_id")]
	public Guid ItemId { get; set; }
	
	[JsonProperty("action")]
	public string Action { get; set; }

	[JsonProperty("locker_id")]
	public Guid LockerId { get; set; }

	[JsonProperty("user_id")]
	public int UserId { get; set; }

	[JsonProperty("user_email")]
	public string UserEmail { get; set; }

	[JsonProperty("group_title")]
	public string GroupTitle { get; set; }

	/// <summary>
	/// Guid, DateTime, int and enum fields absent from the JSON keep their default values rather
	/// than null, and handlers test ids with IsEmpty.
	/// </summary>
	[JsonProperty("identity_id")]
	public Guid IdentityId { get; set; }

	/// <summary>
	/// Named status in the JSON but ItemStatus in code; the remove-share handler passes it on.
	/// </summary>
	[JsonProperty("status")]
	public ItemShareStatus ItemStatus { get; set; }
}

public class Metadata
{
    [JsonProperty("message_id")]
    public string MessageId { get; set; }
    
    [JsonProperty("acked")]
	public bool Acked { get; set; }
    
    [JsonProperty("target_uid")]
    public string TargetUid { get; set; }
}


public class UserNotification
{
	[JsonProperty("title")]
	public string Title { get; set; }
	
	[JsonProperty("body")]
	public string Body { get; set; }

	/// <summary>
	/// Inside this namespace Action resolves to the class below, which takes precedence over
	/// System.Action brought in by the using directive.
	/// </summary>
	[JsonProperty("actions")]
	public Action[] Actions { get; set; }
}

public class Action
{
	[JsonProperty("name")]
	public string Name { get; set; }
	
	[JsonProperty("url")]
	public string Url { get; set; }
}
