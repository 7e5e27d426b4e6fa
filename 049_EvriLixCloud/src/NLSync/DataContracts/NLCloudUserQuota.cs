/*
 * Concrete ICloudUserQuota that CloudQuotaConverter produces. Total, used and free are unsigned,
 * quota is a signed long and relative is a double.
 */
using Newtonsoft.Json;
using EvriLix.Data.Contracts;

namespace EvriLix.Cloud.NLSync.DataContracts
{
	public class NLCloudUserQuota : ICloudUserQuota
	{
		[JsonProperty("total")]
		public ulong Total { get; set; }

		[JsonProperty("used")]
		public ulong Used { get; set; }

		[JsonProperty("free")]
		public ulong Free { get; set; }

		[JsonProperty("quota")]
		public long Quota { get; set; }

		[JsonProperty("relative")]
		public double Relative { get; set; }
	}
}
