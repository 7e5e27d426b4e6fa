/*
 * Base JSON converter that stores EncryptedData as one string value. Reading casts the token to a
 * string and decodes it with StringToBinary; writing encodes GetBytes() with BinaryToString.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;

namespace EvriLix.Core.Json.Abstract
{
	public abstract class EncryptedDataConverter : JsonConverter<EncryptedData>
	{
		public override EncryptedData ReadJson(JsonReader reader, Type objectType, EncryptedData existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			// A token whose value is not a string makes this cast throw.
			var value = (string)reader.Value;
			return new EncryptedData(StringToBinary(value));
		}

		public override void WriteJson(JsonWriter writer, EncryptedData value, JsonSerializer serializer)
		{
			writer.WriteValue(BinaryToString(value.GetBytes()));
		}

		protected abstract byte[] StringToBinary(string data);

		protected abstract string BinaryToString(byte[] data);
	}
}
