/*
 * JSON models for user action reports: the action enum is written as a snake_case string, so
 * LogInUser becomes log_in_user.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace EvriLix.Api.Contracts.User
{
	public enum UserActionType
	{
		PlatformUnlock,
		LogInUser
	}

	public class UserAction
	{
		[JsonProperty("action")]
		[JsonConverter(typeof(StringEnumConverter), typeof(SnakeCaseNamingStrategy))]
		public UserActionType Action { get; set; }

		[JsonProperty("date")]
		public string Date { get; set; }

		[JsonProperty("platform")]
		public string Platform { get; set; } = "win";
	}
}
