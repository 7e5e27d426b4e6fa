using EvriLix.Core.Configuration.Interface;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Core.Configuration.Service
{
    [AppScope(Scope.MainParentInProcess, true)]
    public class AppRuntimeConfigurationService : IAppRuntimeConfigurationService
    {
#if DEBUG
        public bool IsDebug => true;
#else
        public bool IsDebug => false;
#endif

        public bool IsProduction => DevDefines.ProductionEnvironment;
    }
}
