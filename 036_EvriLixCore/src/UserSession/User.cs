namespace EvriLix.Core.UserSession {
    using Json;
    using Newtonsoft.Json;
    using EvriLix.Data.Contracts;
    using EvriLix.Data.Enums;
    using EvriLix.Data.Models.Organization;
    using System;

    /// <summary>
    /// Represents a user of the application.
    /// </summary>
    public class User : IUser {
        /// <summary>
        /// Gets or sets the user's unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the user's salt.
        /// </summary>
        [JsonConverter(typeof(UrlSafeBase64Converter))]
        public virtual byte[] Salt { get; set; }

        /// <summary>
        /// Gets or sets the user's email.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the user's plan.
        /// </summary>
        public UserPlan UserPlan { get; set; }

        /// <summary>
        /// Gets or sets the user's last update date.
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Gets or sets the user's creation date.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Gets t he user's verification status.
        /// </summary>
        [JsonProperty("verified")]
        public bool IsVerified { get; set; }

        /// <summary>
        /// Gets the user's unique Universal Identifier.
        /// </summary>
        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        /// <summary>
        /// Gets the URI for the corresponding cloud service.
        /// </summary>
        [JsonProperty("cloud_uri")]
        public string CloudUri { get; set; }

        /// <summary>
        /// Gets the user's test group for A/B Testing.
        /// </summary>
        public int TestGroup { get; }

        /// <summary>
        /// Gets or sets the user's organization settings.
        /// </summary>
        public virtual UserOrganizationSetting[] OrganizationSettings { get; set; }

        /// <summary>
        /// Gets or sets the user's organization invites.
        /// </summary>
        public virtual UserOrganizationInvite[] OrganizationInvites { get; set; }

        /// <summary>
        /// Gets the the user's organization.
        /// </summary>
        public virtual OrganizationUser OrganizationUser { get; set; }

        /// <summary>
        /// Gets the the user's organization key.
        /// </summary>
        public virtual UserOrganizationKey OrganizationKey { get; set; }

        /// <summary>
        /// Gets the user's authentication status.
        /// </summary>
        [JsonIgnore]
        public bool IsAuthenticated { get; set; } = true;

        /// <summary>
        /// Gets or sets how many days deleted files stay in the trash bin; 0 keeps them.
        /// </summary>
        public int TrashBinRetentionPeriod { get; set; }
    }
}
