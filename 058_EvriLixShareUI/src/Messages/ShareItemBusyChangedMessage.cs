/*
 * Message reporting whether the entry for one share receiver is busy.
 */
namespace EvriLix.ShareUI.Messages;

public class ShareItemBusyChangedMessage
{
    public ShareItemBusyChangedMessage(string itemValue, bool isBusy)
    {
        ShareReceiver = itemValue;
        IsBusy = isBusy;
    }

    public string ShareReceiver { get; }
    public bool IsBusy { get; }
}
