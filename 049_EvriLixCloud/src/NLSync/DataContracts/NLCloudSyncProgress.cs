/*
 * Sync progress report pairing the current file's progress with overall progress and a free-text
 * status string.
 */
using Newtonsoft.Json;

namespace EvriLix.Cloud.NLSync.DataContracts
{
	public class NLCloudSyncProgress
	{
		[JsonProperty("file")]
		public string File { get; set; }
		
		[JsonProperty("progress")]
		public double Progress { get; set; }
		
		[JsonProperty("totalProgress")]
		public double TotalProgress { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }
	}
}
