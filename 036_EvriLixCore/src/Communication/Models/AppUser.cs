/*
 * Adds a Json.NET constructor to a User subtype so it can be deserialized; every argument goes
 * straight to the base constructor unchanged.
 */
using EvriLix.Data;
using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Communication.Models
{
    public class AppUser : User
    {
        /// <summary>
        /// Newtonsoft.Json uses this constructor and binds JSON properties to its parameters by
        /// name.
        /// </summary>
        [JsonConstructor]
        public AppUser(int id, byte[] salt, string email, UserPlan userPlan, DateTime updatedAt, DateTime createdAt, bool isVerified, Guid uuid, string cloudUri, int testGroup)
            : base(id, salt, email, userPlan, updatedAt, createdAt, isVerified, uuid, cloudUri, testGroup)
        {
        }
    }
}
