using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.FileSystem.Structure;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.FileSystem.Helpers
{
    /// <summary>
    /// Applies a vault rename the user left pending in the recent list.
    /// </summary>
    public static class LockerRenameHelper
    {
        public static async Task TryRename(string path, CurrentUser currentUser)
        {
            try
            {
                Recent recent = currentUser?.Settings?.Recents?.FirstOrDefault(item => item.Path.EqualsIgnoringCase(path));
                if (!(recent is null)
                    && !string.IsNullOrWhiteSpace(recent.NewName))
                {
                    // go back on rename flow, which is not supported at all, this can happen as prev. versions are handling this editing flow internally
                    // so we should avoid it
                    if (recent.ContainerNameUnextended.Equals(recent.NewNameUnextended))
                    {
                        recent.NewName = string.Empty;
                        return;
                    }

                    if ((await Folder.Create(recent.Path).Rename(LockerContainerPath.Extended(recent.NewName))).Success)
                    {
                        // Marked as changed only when the folder rename succeeds; a failed rename
                        // leaves NewName pending.
                        recent.NameChanged();
                    }
                }
            }
            catch { }
        }
    }
}
