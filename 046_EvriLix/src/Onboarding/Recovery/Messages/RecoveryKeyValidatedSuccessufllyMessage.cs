/*
 * Carries no data; publishing an instance is the whole signal.
 */
namespace EvriLix.Onboarding.Recovery.Messages
{
    public class RecoveryKeyValidatedSuccessufllyMessage
    {
    }
}
