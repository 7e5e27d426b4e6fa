/*
 * Hooks the authentication module into the client app's start-up as an
 * IClientAppModuleInitializer. It receives an instance loader through its constructor and sets a
 * private flag when Initialize runs.
 */
using System;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.AuthenticationUI.ModuleInfra
{
	public class AuthenticationModuleInitializer : IClientAppModuleInitializer
	{
		/// <summary>
		/// Set once in the constructor and readonly afterwards, so it cannot be replaced after
		/// construction.
		/// </summary>
		private readonly IInstanceLoader _instanceLoader;

		private bool _isModuleEnabled;

		public AuthenticationModuleInitializer(IInstanceLoader instanceLoader)
		{
			_instanceLoader = instanceLoader;
		}

		/// <summary>
		/// Takes no input and does no loading. Its only effect is to turn the enabled flag on, and
		/// repeated calls leave it on.
		/// </summary>
		public void Initialize()
		{
			_isModuleEnabled = true;
		}

		public void InitializeCloudComponents(ICloudComponents cloudComponents)
		{
			throw new NotImplementedException();
		}

		public void InitializeCommandBar(ICommandBar commandBar)
		{
			throw new NotImplementedException();
		}

		public void InitializeFileExplorer(IFileExplorer fileExplorer)
		{
			throw new NotImplementedException();
		}

		public void InitializeLeftSidebar(ILeftSideBar leftSideBar)
		{
			throw new NotImplementedException();
		}

		public void InitializeMainMenu(IMainMenu mainMenu)
		{
			throw new NotImplementedException();
		}

		public void InitializeRightSidebar(IRightSideBar rightSideBar)
		{
			throw new NotImplementedException();
		}

		public void InitializeSettingsScreen(ISettingsScreen settingsScreen)
		{
			throw new NotImplementedException();
		}

		public void InitializeShareScreen(IShareScreen shareScreen)
		{
			throw new NotImplementedException();
		}
	}
}
