/*
 * Module initializer for the analytics module, which has no UI of its own. Initialize only marks
 * the module enabled. Every hook for attaching to a UI surface (cloud components, command bar,
 * file explorer, sidebars, main menu, settings and share screens) throws NotSupportedException, so
 * calling any of them raises that exception.
 */
using System;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.AnalyticsUI.ModuleInfra
{
    public class AnalyticsModuleInitializer : IClientAppModuleInitializer
    {
        private readonly IInstanceLoader _instanceLoader;
        /// <summary>
        /// Starts false and becomes true once Initialize runs; nothing in this class resets it.
        /// </summary>
        private bool _isModuleEnabled;

        public AnalyticsModuleInitializer(IInstanceLoader instanceLoader)
        {
            _instanceLoader = instanceLoader;
        }

        /// <summary>
        /// Calling it again leaves the flag true.
        /// </summary>
        public void Initialize()
        {
            _isModuleEnabled = true;
        }

        public void InitializeCloudComponents(ICloudComponents cloudComponents)
        {
            throw new NotSupportedException();
        }

        public void InitializeCommandBar(ICommandBar commandBar)
        {
            throw new NotSupportedException();
        }

        public void InitializeFileExplorer(IFileExplorer fileExplorer)
        {
            throw new NotSupportedException();
        }

        public void InitializeLeftSidebar(ILeftSideBar leftSideBar)
        {
            throw new NotSupportedException();
        }

        public void InitializeMainMenu(IMainMenu mainMenu)
        {
            throw new NotSupportedException();
        }

        public void InitializeRightSidebar(IRightSideBar rightSideBar)
        {
            throw new NotSupportedException();
        }

        public void InitializeSettingsScreen(ISettingsScreen settingsScreen)
        {
            throw new NotSupportedException();
        }

        public void InitializeShareScreen(IShareScreen shareScreen)
        {
            throw new NotSupportedException();
        }
    }
}
