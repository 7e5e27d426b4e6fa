/*
 * Wraps container lookup criteria in a top-level 'filters' JSON object; callers build a Filters
 * with one of two constructors and pass it to ContainerFilter.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class ContainerFilter
    {
        public ContainerFilter(Filters filters)
        {
            Filters = filters;
        }

        [JsonProperty("filters")]
        public Filters Filters { get; set; }
    }

    public class Filters
    {
        /// <summary>
        /// Lookup by keychain or encrypted container. Both arguments are optional, so new Filters()
        /// lands here with every field null.
        /// </summary>
        public Filters(string keychainGuid = null, string encryptedContainerGuid = null)
        {
            KeychainGuid = keychainGuid;
            EncryptedContainerGuid = encryptedContainerGuid;
        }

        /// <summary>
        /// Lookup for one user by local user id, container guid and salt. A call with exactly three
        /// strings resolves to this constructor, and the other two fields stay null.
        /// </summary>
        public Filters(string containerLocalUserId, string containerGuid, string salt)
        {
            ContainerLocalUserId = containerLocalUserId;
            ContainerGuid = containerGuid;
            Salt = salt;
        }

        [JsonProperty("keychain_guid")]
        public string KeychainGuid { get; set; }

        [JsonProperty("encrypted_container_guid")]
        public string EncryptedContainerGuid { get; set; }

        [JsonProperty("container_local_user_id")]
        public string ContainerLocalUserId { get; set; }

        [JsonProperty("container_guid")]
        public string ContainerGuid { get; set; }

        [JsonProperty("salt")]
        public string Salt { get; set; }
    }
}
