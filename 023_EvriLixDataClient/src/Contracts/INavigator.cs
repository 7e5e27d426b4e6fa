/*
 * Folder navigation with back and forward history. Navigate sets a new folder, and Back and
 * Forward each take a locker root path. CanGoBackward and CanGoForward tell whether each move is
 * possible, and events report folder and stack changes.
 */
namespace EvriLix.Data.Client.Contracts
{
    using System;

    using Models;

    using EvriLix.Data.Client.Events;
    using EvriLix.FileSystem.Shared.Structure;

    public interface INavigator
    {
        event EventHandler<FolderChangeNavigationEventArgs> FolderChanged;

        event EventHandler<EventArgs> StacksChanged;

        bool CanGoForward { get; }

        bool CanGoBackward { get; }

        Folder CurrentFolder { get; set; }

        string CurrentFriendlyPath { get; }

        void ClearCurrentFriendlyPath();

        void Navigate(Folder folder, string friendlyContainerName = null, Folder navigateFolder = null);

        void Back(string lockerRoot);

        void Forward(string lockerRoot);

        void ClearStacks();

        void CheckStacks();
    }
}
