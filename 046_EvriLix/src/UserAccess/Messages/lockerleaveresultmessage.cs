/*
 * Carries the result of leaving a locker together with that locker. On success, the share dialog
 * asks for its window to close.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.UserAccess.Messages
{
    public class LockerLeaveResultMessage
    {
        public Result LeaveResult { get; }
        public Locker Locker { get; }

        public LockerLeaveResultMessage(Result result, Locker locker)
        {
            LeaveResult = result;
            Locker = locker;
        }
    }
}
