/*
 * One entry in the root listing's files, with its name, type string and alternative name.
 */
using Newtonsoft.Json;

namespace EvriLix.Cloud.NLSync.DataContracts
{
	public class NLCloudRootItem
	{
		[JsonProperty("name")]
		public string Name { get; set; }
		
		[JsonProperty("type")]
		public string Type { get; set; }
		
		[JsonProperty("alternativeName")]
		public string AlternativeName { get; set; }
	}
}
