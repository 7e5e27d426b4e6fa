/*
 * Extends the default Newtonsoft.Json contract resolver so byte arrays and EncryptedData values
 * are written and read as URL-safe Base64. It does this by attaching a converter to each of those
 * two types' contracts.
 */
using System;

using Newtonsoft.Json.Serialization;

using EvriLix.Data;
using EvriLix.SystemBase.Json;

using static Sodium.Utilities;

namespace EvriLix.Core.Json
{
    /// <summary>
    /// Uses URL-safe Base64.
    /// </summary>
    public class BaseContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract jsonContract = base.CreateContract(objectType);

            // Types other than these two keep the contract the base resolver built, unchanged.
            if (objectType == typeof(byte[]))
            {
                jsonContract.Converter = new JsonBase64Converter(Base64Variant.UrlSafe);
            }
            else if (objectType == typeof(EncryptedData))
            {
                jsonContract.Converter = new EncryptedDataConverter(Base64Variant.UrlSafe);
            }

            return jsonContract;
        }
    }
}
