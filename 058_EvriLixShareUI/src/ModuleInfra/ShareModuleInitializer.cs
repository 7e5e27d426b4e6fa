/*
 * Implements a client app module initializer in which Initialize only sets a private enabled flag.
 * Each of its eight hook methods for UI areas has an empty body, so calling them changes nothing.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.ShareUI.ModuleInfra
{
    public class ShareModuleInitializer : IClientAppModuleInitializer
    {
        private readonly IInstanceLoader _instanceLoader;
        /// <summary>
        /// Starts false and becomes true only through Initialize.
        /// </summary>
        private bool _isModuleEnabled = false;

        /// <summary>
        /// Stores the injected loader as given, with no null check.
        /// </summary>
        public ShareModuleInitializer(IInstanceLoader instanceLoader)
        {
            _instanceLoader = instanceLoader;
        }

        public void Initialize()
        {
            // Repeated calls leave the flag true, and this class never resets it.
            _isModuleEnabled = true;
        }

        public void InitializeCloudComponents(ICloudComponents cloudComponents)
        {
        }

        public void InitializeCommandBar(ICommandBar commandBar)
        {
        }

        public void InitializeFileExplorer(IFileExplorer fileExplorer)
        {
        }

        public void InitializeLeftSidebar(ILeftSideBar leftSideBar)
        {
        }

        public void InitializeMainMenu(IMainMenu mainMenu)
        {
        }

        public void InitializeRightSidebar(IRightSideBar rightSideBar)
        {
        }

        public void InitializeSettingsScreen(ISettingsScreen settingsScreen)
        {
        }

        public void InitializeShareScreen(IShareScreen shareScreen)
        {
        }
    }
}
