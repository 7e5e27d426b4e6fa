using EvriLix.Core.Registry;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Extensions
{
    public static class FileExplorerItemExtensions
    {
        /// <summary>
        /// Starting a rename seeds the edit text with what the view shows: the full name when
        /// extensions are on or the item is a container, otherwise the base name, which
        /// SubmitRename extends again. Ending it puts the shown name back.
        /// </summary>
        public static void SetRenaming(this FileExplorerItem explorerItem, bool renaming)
        {
            if (renaming)
            {
                explorerItem.NewName = RegistryService.ExtensionsOn || explorerItem.IsFolder
                    ? explorerItem.NameWithExtension
                    : explorerItem.NameWithoutExtension;
            }
            else
            {
                explorerItem.NewName = explorerItem.Name;
            }

            explorerItem.Renaming = renaming;
        }

        /// <summary>
        /// A fresh entry that replaces one being renamed keeps its open edit and the text typed so far.
        /// </summary>
        public static void TransferRenamingStatus(this FileExplorerItem explorerItem, FileExplorerItem previousItem)
        {
            if (!previousItem.Renaming)
            {
                return;
            }

            explorerItem.NewName = previousItem.NewName;
            explorerItem.Renaming = true;
        }
    }
}
