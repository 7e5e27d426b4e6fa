/*
 * Message with one settable HasFinished flag, false unless assigned.
 */
namespace EvriLix.Data.Client.Messages;

public class StopOnboardingMessage
{
    public bool HasFinished { get; set; }
}
