/*
 * Mirrors BaseContractResolver but attaches converters that use the original, padded Base64
 * alphabet for byte arrays and EncryptedData.
 */
using System;

using Newtonsoft.Json.Serialization;

using EvriLix.Data;
using EvriLix.SystemBase.Json;

using static Sodium.Utilities;

namespace EvriLix.Core.Json
{
    /// <summary>
    /// Uses Base64 with padding.
    /// </summary>
    public class OriginalBase64Resolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract jsonContract = base.CreateContract(objectType);

            if (objectType == typeof(byte[]))
            {
                jsonContract.Converter = new JsonBase64Converter(Base64Variant.Original);
            }
            else if (objectType == typeof(EncryptedData))
            {
                jsonContract.Converter = new EncryptedDataConverter(Base64Variant.Original);
            }

            // Every other type keeps the default contract. This class derives from
            // DefaultContractResolver directly, not from BaseContractResolver.
            return jsonContract;
        }
    }
}
