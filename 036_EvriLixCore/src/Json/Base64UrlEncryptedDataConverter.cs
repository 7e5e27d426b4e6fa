/*
 * Uses the same string form as the Base64 converter, but the bytes go through Base64Url.Encode and
 * Decode instead of Convert.
 */
using EvriLix.Core.Json.Abstract;
using EvriLix.SystemBase.Converters;

namespace EvriLix.Core.Json
{
	public class Base64UrlEncryptedDataConverter : Abstract.EncryptedDataConverter
	{
		protected override byte[] StringToBinary(string data)
		{
			return Base64Url.Decode(data);
		}

		protected override string BinaryToString(byte[] data)
		{
			return Base64Url.Encode(data);
		}
	}
}
