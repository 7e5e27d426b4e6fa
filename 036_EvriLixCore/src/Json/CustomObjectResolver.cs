/*
 * Adds a CustomObjectConverter for type T, built from the template each subclass supplies through
 * JsonMapping. This sits on top of the URL-safe Base64 handling of its base resolver.
 */
using System;

using Newtonsoft.Json.Serialization;

namespace EvriLix.Core.Json
{
    public abstract class CustomObjectResolver<T> : BaseContractResolver
    {
        public abstract string JsonMapping { get; }

        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract jsonContract = base.CreateContract(objectType);

            if (objectType == typeof(T))
            {
                jsonContract.Converter = new CustomObjectConverter<T>(JsonMapping);
            }

            return jsonContract;
        }
    }
}
