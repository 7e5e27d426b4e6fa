/*
 * Maps the Guids byte array of EncryptedContainerGuids to the JSON name encrypted_container_guids.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class EncryptedContainerGuidsResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings => new Dictionary<string, string>
        {
            {"Guids", "encrypted_container_guids"}
        };
    }
}
