/*
 * Holds the user's trash retention period, read from JSON field trash_retention_period.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.User
{
	public class CloudProperties
	{
		[JsonProperty("trash_retention_period")]
		public int TrashRetentionPeriod { get; set; }
	}
}
