/*
 * Message pairing the Result of removing a receiver's access with that receiver's identifying
 * string.
 */
using EvriLix.Core.Functional;

namespace EvriLix.ShareUI.Messages;

public class LockerAccessRemoveResultMessage
{
    public LockerAccessRemoveResultMessage(Result result, string shareItem)
    {
        RemoveResult = result;
        ShareReceiver = shareItem;
    }

    public Result RemoveResult { get; }
    public string ShareReceiver { get; }
}
