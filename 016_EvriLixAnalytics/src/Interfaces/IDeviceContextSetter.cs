/*
 * Declares a pair of calls that set and clear the analytics device context.
 */
namespace EvriLix.Analytics.Interfaces
{
    public interface IDeviceContextSetter
    {
        void Set();
        void Clear();
    }
}
