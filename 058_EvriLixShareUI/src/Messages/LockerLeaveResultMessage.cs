/*
 * Message pairing the Result of leaving a locker with the Locker it concerns.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.ShareUI.Messages;

public class LockerLeaveResultMessage
{
    public LockerLeaveResultMessage(Result result, Locker locker)
    {
        LeaveResult = result;
        Locker = locker;
    }

    public Result LeaveResult { get; }
    public Locker Locker { get; }
}
