/*
 * Arguments for INavigator's FolderChanged event: the folder as an IContainer plus a friendly
 * path, both fixed at construction.
 */
namespace EvriLix.Data.Client.Events
{
    using System;

    using EvriLix.Data.Contracts;

    public class FolderChangeNavigationEventArgs : EventArgs
    {
        public IContainer Folder { get; }

        public string FriendlyPath { get; }

        public FolderChangeNavigationEventArgs(IContainer folder, string friendlyPath)
        {
            this.Folder = folder;
            this.FriendlyPath = friendlyPath;
        }
    }
}
