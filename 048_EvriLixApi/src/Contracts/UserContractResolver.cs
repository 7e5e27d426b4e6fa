/*
 * Maps properties of the session User type to the JSON names used in API contracts by overriding
 * PropertyMappings from SimplePropertyResolver.
 */
using EvriLix.Core.Json;
using System.Collections.Generic;
using UserContract = EvriLix.Core.UserSession.User;

namespace EvriLix.Api.Contracts
{
    public class UserContractResolver : SimplePropertyResolver
    {
        /// <summary>
        /// Being expression-bodied, every read builds a new dictionary, so edits to a returned one
        /// are lost. Keys come from nameof and follow User property renames. Id, Salt, Email and
        /// Uuid are just lowercased (so "Email" becomes "email"), while IsVerified maps to
        /// "verified".
        /// </summary>
        public override Dictionary<string, string> PropertyMappings => new Dictionary<string, string>
        {
            { nameof(UserContract.Id),nameof(UserContract.Id).ToLowerInvariant() },
            { nameof(UserContract.Salt),nameof(UserContract.Salt).ToLowerInvariant() },
            { nameof(UserContract.Email),nameof(UserContract.Email).ToLowerInvariant() },
            { nameof(UserContract.UpdatedAt),"updated_at" },
            { nameof(UserContract.CreatedAt),"created_at" },
            { nameof(UserContract.IsVerified),"verified" },
            { nameof(UserContract.Uuid),nameof(UserContract.Uuid).ToLowerInvariant() },
            { nameof(UserContract.CloudUri),"cloud_uri" },
            { nameof(UserContract.TestGroup),"test_group" },
        };
    }
}
