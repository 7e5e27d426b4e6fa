/*
 * Root listing reply holding files and lockers plus a success flag and error text; arrays absent
 * from the JSON leave Files or Lockers null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Cloud.NLSync.DataContracts
{
	public class NLCloudRootContents
	{
		[JsonProperty("files")]
		public IEnumerable<NLCloudRootItem> Files { get; set; }
		
		[JsonProperty("lockers")]
		public IEnumerable<NLCloudLocker> Lockers { get; set; }
		
		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }
		
		[JsonProperty("success")]
		public bool Success { get; set; }
	}
}
