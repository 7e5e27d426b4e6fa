/*
 * Stores EncryptedData as standard Base64 text, and Convert.FromBase64String throws
 * FormatException when the JSON string is not valid Base64.
 */
using System;
using EvriLix.Core.Json.Abstract;

namespace EvriLix.Core.Json
{
	public class Base64EncryptedDataConverter : Abstract.EncryptedDataConverter
	{
		protected override byte[] StringToBinary(string data)
		{
			return Convert.FromBase64String(data);
		}

		protected override string BinaryToString(byte[] data)
		{
			return Convert.ToBase64String(data);
		}
	}
}
