namespace EvriLix.Core.Communication.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using EvriLix.Data.Contracts;

    /// <summary>
    /// Cloud account record mapped from JSON keys, including the all-lowercase "displayname".
    /// </summary>
    public class NLCloudUser : ICloudUser
    {
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the backend.
        /// </summary>
        [JsonProperty("backend")]
        public string Backend { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of backend capabilities and whether they are enabled.
        /// </summary>
        [JsonProperty("backendCapabilities")]
        public Dictionary<string, bool> BackendCapabilities { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [JsonProperty("displayname")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the last login.
        /// </summary>
        [JsonProperty("lastLogin")]
        public ulong LastLoginTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the locale.
        /// </summary>
        [JsonProperty("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Gets or sets the maximum synced file size.
        /// </summary>
        [JsonProperty("maxSyncedFileSize")]
        public ulong MaxSyncedFileSize { get; set; }

        /// <summary>
        /// Gets or sets the phone.
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Gets or sets the quota.
        /// </summary>
        [JsonProperty("quota")]
        public ICloudUserQuota Quota { get; set; }

        /// <summary>
        /// Gets or sets the storage location.
        /// </summary>
        [JsonProperty("storageLocation")]
        public string StorageLocation { get; set; }

        /// <summary>
        /// Gets or sets the subadmin.
        /// </summary>
        [JsonProperty("subadmin")]
        public string[] SubAdmin { get; set; }

        /// <summary>
        /// Gets or sets the twitter.
        /// </summary>
        [JsonProperty("twitter")]
        public string Twitter { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the website.
        /// </summary>
        [JsonProperty("website")]
        public string Website { get; set; }
    }
}
