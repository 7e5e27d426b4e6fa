/*
 * Keeps an injected instance loader from construction and records, through a private flag, that
 * Initialize has been called on this module initializer.
 */
using Autofac;
using EvriLix.Data.Client.Contracts;
using EvriLix.Core.Contracts;

namespace EvriLix.OnboardingUI.ModuleInfra
{
    public class OnboardingModuleInitializer : IClientAppModuleInitializer
    {
        private readonly IInstanceLoader _instanceLoader;

        /// <summary>
        /// Starts false and becomes true only when Initialize runs; calling Initialize again leaves
        /// it true.
        /// </summary>
        private bool _isModuleEnabled;

        /// <summary>
        /// Creates the instance of <see cref="OnboardingModuleInitializer"/>.
        /// </summary>
        public OnboardingModuleInitializer(IInstanceLoader instanceLoader)
        {
            _instanceLoader = instanceLoader;
        }

        /// <inheritdoc />
        public void Initialize()
        {
            _isModuleEnabled = true;
        }
    }
}
