/*
 * Subset of the current user record: its Uuid and nested cloud properties.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.User
{
	public class UserDetails
	{
		public string Uuid { get; set; }
		
		[JsonProperty("cloud_properties")]
		public CloudProperties CloudProperties { get; set; }
	}
}
