/*
 * Contract for setting device context; it takes no input and returns nothing.
 */
namespace EvriLix.Analytics.Interfaces.MooseContext.Device
{
    public interface IMooseDeviceContextSetter
    {
        void SetDeviceContext();
    }
}
