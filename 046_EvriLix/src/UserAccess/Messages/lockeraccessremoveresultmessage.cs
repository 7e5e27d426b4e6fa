/*
 * Pairs the outcome of removing someone's locker access with their email, so the share dialog can
 * drop that entry or show an error.
 */
using EvriLix.Core.Functional;

namespace EvriLix.UserAccess.Messages
{
    public class LockerAccessRemoveResultMessage
    {
        public Result RemoveResult { get; }
        public string Email { get; }

        public LockerAccessRemoveResultMessage(Result result, string email)
        {
            RemoveResult = result;
            Email = email;
        }
    }
}
