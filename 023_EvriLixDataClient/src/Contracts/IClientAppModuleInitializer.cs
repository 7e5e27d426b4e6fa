/*
 * Contract for a module that takes a general Initialize call plus one initialization call per
 * shell component. Each of those calls receives that component's interface as its only argument.
 */
namespace EvriLix.Data.Client.Contracts
{
    using Caliburn.Micro;

    public interface IClientAppModuleInitializer
    {
        void Initialize();

        void InitializeCommandBar(ICommandBar commandBar);

        void InitializeLeftSidebar(ILeftSideBar leftSideBar);

        void InitializeFileExplorer(IFileExplorer fileExplorer);

        void InitializeRightSidebar(IRightSideBar rightSideBar);

        void InitializeSettingsScreen(ISettingsScreen settingsScreen);

        void InitializeShareScreen(IShareScreen shareScreen);

        void InitializeCloudComponents(ICloudComponents cloudComponents);
    }
}
