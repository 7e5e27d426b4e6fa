/*
 * Keeps an injected instance loader and flips a module-enabled flag to true when Initialize runs.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.FeedbackUI.ModuleInfra {
    public partial class FeedbackModuleInitializer : IClientAppModuleInitializer {
        private readonly IInstanceLoader _instanceLoader;
        /// <summary>
        /// Defaults to false after construction; Initialize sets it to true.
        /// </summary>
        private bool _isModuleEnabled;

        public FeedbackModuleInitializer(IInstanceLoader instanceLoader) {
            _instanceLoader = instanceLoader;
        }

        public void Initialize() {
            _isModuleEnabled = true;
        }
    }
}
