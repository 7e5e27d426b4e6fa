/*
 * Acts as the Organization module's client-app initializer. The constructor stores an instance
 * loader, and Initialize only marks the module enabled. Every UI-surface hook throws
 * NotSupportedException, so the host must not call them for this module.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using System;

namespace EvriLix.OrganizationUI.ModuleInfra
{
    public class OrganizationModuleInitializer : IClientAppModuleInitializer
    {
        private readonly IInstanceLoader _instanceLoader;
        /// <summary>
        /// Starts false and becomes true only when Initialize runs; no other member changes it.
        /// </summary>
        private bool _isModuleEnabled;

        public OrganizationModuleInitializer(IInstanceLoader instanceLoader)
        {
            _instanceLoader = instanceLoader;
        }

        public void Initialize()
        {
            _isModuleEnabled = true;
        }

        /// <summary>
        /// This and each hook below throw before touching their argument. Calling one fails with an
        /// exception rather than doing nothing.
        /// </summary>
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
