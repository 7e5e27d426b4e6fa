/*
 * Message carrying one busy flag, which cannot be changed after construction.
 */
namespace EvriLix.ShareUI.Messages;

public class RoleChangeBusyMessage
{
    public RoleChangeBusyMessage(bool isBusy)
    {
        IsBusy = isBusy;
    }
    
    public bool IsBusy { get; private set; }
}
