/*
 * An immutable pair of a user's Guid and email address, both set at construction.
 */
using System;

namespace EvriLix.Core.Sharing
{
    public class UserShareInfo
    {
        public UserShareInfo(Guid id, string email)
        {
            Id = id;
            Email = email;
        }

        public Guid Id { get; }

        public string Email { get; }
    }
}
