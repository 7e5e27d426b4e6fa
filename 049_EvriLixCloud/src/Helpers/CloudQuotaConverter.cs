/*
 * Lets Json.NET read and write members typed as the ICloudUserQuota interface by substituting the
 * concrete NLCloudUserQuota class. CanConvert matches only the interface, so the nested calls for
 * NLCloudUserQuota never come back into this converter.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Cloud.NLSync.DataContracts;
using EvriLix.Data.Contracts;

namespace EvriLix.Cloud.Helpers
{
	public class CloudQuotaConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ICloudUserQuota);
		}

		public override object ReadJson(
			JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer
		)
		{
			return serializer.Deserialize(reader, typeof(NLCloudUserQuota));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value, typeof(NLCloudUserQuota));
		}
	}
}
