namespace EvriLix.Analytics.Interfaces.MooseContext.Application
{
    /// <summary>
    /// Sets the application part of the analytics context (name, platform, arch, version).
    /// </summary>
    public interface IMooseAppContextSetter
    {
    }
}
