/*
 * Contract for initializing logging and then handing out the resulting ILogService.
 */
using Melranex.Common.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Contracts
{
    public interface INLCoreLoggerInitializer
    {
        void Initialize();
        ILogService GetLogger();
    }
}
