/*
 * Declares one member, Unset, which takes no arguments and returns nothing.
 */
namespace EvriLix.Core.Analytics.Moose
{
    public interface IMooseContextUnsetter
    {
        void Unset();
    }
}
