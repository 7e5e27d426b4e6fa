/*
 * Drives the inline rename of a locker entry in the side bar. RenameInitialize puts an item into
 * rename mode with its current name, CancelRename leaves that mode, and RenameLocker commits the
 * edit. RenameLocker normalizes the typed name, drops renames that change nothing, validates the
 * name against the locker's containing directory, and then passes the rename to the locker
 * manager. A one-slot semaphore makes commits run one at a time, and any exception is shown in a
 * warning dialog instead of being passed to the caller.
 */
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Models;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.SystemBase.Utils;
using System;
using SysIO = EvriLix.SystemBase.IO;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Application.Utils;

namespace EvriLix.Services.LeftSideBar
{
    [AppScope(Scope.Instance, true, AppUsing.MainApp)]
    public class LockerListItemRenameService : ILockerListItemRenameService
    {
        private readonly IMessageDialogService _messageDialogService;
        private readonly IMainAppLockerManager _lockerManager;

        /// <summary>
        /// Holds one slot, so overlapping RenameLocker calls run in sequence; the slot is released
        /// in the finally block on every path that acquired it.
        /// </summary>
        private readonly SemaphoreSlim _itemRenameSemaphore = new(1, 1);

        public LockerListItemRenameService(
            IMessageDialogService messageDialogService,
            IMainAppLockerManager lockerManager)
        {
            _messageDialogService = messageDialogService;
            _lockerManager = lockerManager;
        }

        public async Task RenameLocker(ILockerListItemViewModel item)
        {
            // This check runs before the semaphore is taken, so a call on an item that is not
            // being renamed returns at once without waiting.
            if (!item.IsRenaming)
            {
                return;
            }

            await _itemRenameSemaphore.WaitAsync();

            try
            {
                // Trims the typed text and applies LockerContainerPath.Extended, so both
                // comparisons below are made against the extended form.
                var normalizedNewName = LockerContainerPath.Extended(item.NewName.Trim());

                if (normalizedNewName == item.Value.NewName
                    || normalizedNewName == LockerExtensions.ContainerName(item.Value))
                {
                    item.IsRenaming = false;
                    item.NewName = string.Empty;
                    return;
                }

                // ValidateNewName reads item.NewName as typed, not the trimmed and extended value
                // built above.
                var isValid = ValidateNewName(item);
                if (!isValid.Success)
                {
                    _messageDialogService.ShowWarningMessage(isValid.Error, Strings.EvriLixTitle);
                    // On a rejected name, the edit text goes back to the locker's current
                    // unextended name before rename mode ends.
                    item.NewName = LockerExtensions.NameUnextended((item.Value));
                    item.IsRenaming = false;
                    return;
                }

                // Rename mode ends before the manager call is awaited, so the item leaves edit
                // state even if that call later throws.
                item.IsRenaming = false;
                                
                await _lockerManager.RenameLocker(item.Value, normalizedNewName);
            }
            catch (Exception ex)
            {
                // Failures from the manager are shown here and not rethrown, so the returned task
                // still completes normally.
                _messageDialogService.ShowWarningMessage(ex.Message, Strings.EvriLixTitle);
            }
            finally
            {
                _itemRenameSemaphore.Release();
            }
        }

        public void RenameInitialize(ILockerListItemViewModel sideBarItem)
        {
            sideBarItem.IsRenaming = true;
            sideBarItem.NewName = sideBarItem.Name;
        }

        public void CancelRename(ILockerListItemViewModel sideBarItem)
        {
            sideBarItem.IsRenaming = false;
        }

        private Result ValidateNewName(ILockerListItemViewModel item)
        {
            // A new name that, once unextended, equals the current Name passes without any further
            // checks.
            if (item.Name == LockerContainerPath.Unextended(item.NewName))
            {
                return Result.Ok();
            }

            // The validator receives the directory that contains the locker and the locker's type,
            // together with the raw new name.
            var lockerPath = SysIO.GetDirectoryName(item.Value.Path);
            
            return LockerNameValidator.ValidateNewLockerName(item.NewName, lockerPath, item.Value.Type);
        }
    }
}
