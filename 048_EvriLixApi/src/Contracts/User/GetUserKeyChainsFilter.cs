/*
 * Key chain lookup body that wraps a Filters object under 'filters'; the dotted JSON names are
 * written literally as keys.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.User
{
    public class GetUserKeyChainsFilter
    {
        public GetUserKeyChainsFilter(Filters filters)
        {
            Filters = filters;
        }

        [JsonProperty("filters")]
        public Filters Filters { get; set; }
    }

    public class Filters
    {
        public Filters(bool usersKeychainsActive = true, string usersKeychainsGuid = null)
        {
            UsersKeychainsActive = usersKeychainsActive;
            UsersKeychainsGuid = usersKeychainsGuid;
            // Only this constructor sets the flag, so only a key chain filter writes
            // users_keychains.active.
            _hasKeychainState = true;
        }

        public Filters(string usersEmail)
        {
            UsersEmail = usersEmail;
        }

        private readonly bool _hasKeychainState;

        /// <summary>
        /// Json.NET calls a method named ShouldSerialize plus the property name before writing that
        /// property. An email filter returns false here, so it leaves out the active flag instead
        /// of sending false.
        /// </summary>
        public bool ShouldSerializeUsersKeychainsActive()
        {
            return _hasKeychainState;
        }

        [JsonProperty("users_keychains.active")]
        public bool UsersKeychainsActive { get; set; }

        [JsonProperty("users_keychains.guid")]
        public string UsersKeychainsGuid { get; set; }

        [JsonProperty("users.email")]
        public string UsersEmail { get; set; }
    }
}
