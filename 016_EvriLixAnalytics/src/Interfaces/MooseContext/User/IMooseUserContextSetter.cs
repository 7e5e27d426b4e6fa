/*
 * Contract for setting the user fingerprint context, with no arguments or result.
 */
namespace EvriLix.Analytics.Interfaces.MooseContext.User
{
    public interface IMooseUserContextSetter
    {
        void SetUserFingerprint();
    }
}
