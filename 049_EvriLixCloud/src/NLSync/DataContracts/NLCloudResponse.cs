/*
 * Reply envelope from the NLSync tool. Type is decoded by CloudResponseTypeConverter, so an
 * unrecognized type string becomes Unknown instead of failing deserialization.
 */
using Newtonsoft.Json;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.Helpers;

namespace EvriLix.Cloud.NLSync.DataContracts
{
	public class NLCloudResponse
	{
		[JsonConverter(typeof(CloudResponseTypeConverter))]
		[JsonProperty(PropertyName = "type")]
		public NLCloudResponseType Type { get; set; }

		[JsonProperty(PropertyName = "success")]
		public bool Success { get; set; }

		[JsonProperty(PropertyName = "errorMessage")]
		public string ErrorMessage { get; set; }
	}
}
