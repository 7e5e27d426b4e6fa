/*
 * Holds a user's email and access-management flag, compared against list entries.
 */
using EvriLix.Data.Config;

namespace EvriLix.UserAccess
{
    public class CurrentUserData
    {
        public bool CanHandleUserAccess { get; set; }
        public string Email { get; set; }
    }
}
