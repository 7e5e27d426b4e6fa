/*
 * File and folder picker dialogs. The multi-path pickers return string arrays, while the
 * single-folder and save pickers return an Option that may hold no path.
 */
namespace EvriLix.Data.Client.Contracts
{
    using EvriLix.Core.Functional;

    public interface IFileDialogService
    {
        string[] GetFiles(string title, bool multiselect = true, string openPath = null);

        string[] GetFolders(string title, string openPath = null, bool closeDialogIfLocker = true);

        Option<string> GetFolder(string title, string defaultFileName, bool closeDialogIfLocker = true, string location = null, string errorMessage = default);

        Option<string> Save(string title, string initialDir = null, string fileName = "Default.locker");
    }
}
