/*
 * Message carrying an input error. The string overload wraps the text with an empty tooltip and
 * IsWarning false.
 */
using EvriLix.ShareUI.Models;

namespace EvriLix.ShareUI.Messages;

public class ShareInputErrorChangedMessage
{
    public ShareItemErrorMessage ErrorMessage { get; }
    
    public ShareInputErrorChangedMessage(ShareItemErrorMessage errorMessage)
    {
        ErrorMessage = errorMessage;
    }

    public ShareInputErrorChangedMessage(string text)
    {
        ErrorMessage = new ShareItemErrorMessage
        {
            Text = text
        };
    }
}
