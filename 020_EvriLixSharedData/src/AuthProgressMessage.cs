/*
 * MediatR notification with two independent progress flags fixed by its constructor, so both may
 * be true, or both false, at once.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class AuthProgressMessage : INotification
{
    public bool LoginInProgress { get; }
    public bool RegisterInProgress { get; }

    public AuthProgressMessage(bool loginInProgress, bool registerInProgress)
    {
        LoginInProgress = loginInProgress;
        RegisterInProgress = registerInProgress;
    }
}
