/*
 * Maps NLCloudResponseType to and from JSON strings. Writing emits the enum's display name.
 * Reading looks the string up in a table built once by MakeEnumLUT and returns Unknown for any
 * string not in it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvriLix.Cloud.Enums;
using EvriLix.Core.Extensions;

namespace EvriLix.Cloud.Helpers
{
	public class CloudResponseTypeConverter : JsonConverter
	{
		private static readonly Dictionary<string, NLCloudResponseType> LUT = EnumExtensions.MakeEnumLUT<NLCloudResponseType>();

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var responseType = (NLCloudResponseType)value;
			writer.WriteValue(responseType.ToDisplayName());
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var read = (string)reader.Value;
			return LUT.ContainsKey(read) ? LUT[read] : NLCloudResponseType.Unknown;
		}

		public override bool CanConvert(Type objectType)
		{
			// Applied through the attribute on NLCloudResponse.Type, where Json.NET uses the
			// converter without consulting CanConvert.
			return objectType == typeof(string);
		}
	}
}
