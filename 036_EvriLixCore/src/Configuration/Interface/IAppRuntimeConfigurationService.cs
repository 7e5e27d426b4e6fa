/*
 * Exposes two read-only flags, IsDebug and IsProduction, for the build mode and the environment.
 */
namespace EvriLix.Core.Configuration.Interface
{
    public interface IAppRuntimeConfigurationService
    {
        bool IsDebug { get; }
        bool IsProduction { get; }
    }
}
