/*
 * Base for dialogs in which the user picks a folder for a locker. BrowseLocation opens a folder
 * picker starting at the current LockerLocation, and cancelling leaves that location unchanged.
 * ValidateLocation warns about and rejects three kinds of folder. It resets LockerLocation to a
 * fallback and reopens the picker, so the user keeps choosing until the pick is valid or the
 * picker is cancelled.
 */
using System.IO;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Extensions;
using EvriLix.Application;

namespace EvriLix.Services.LockerDialog.ViewModels;

public abstract class BrowsableLockerDialogViewModel : ModalDialogScreen
{
    private readonly IFileDialogService _fileDialogService;
    private readonly IMessageDialogService _messageDialogService;

    protected BrowsableLockerDialogViewModel(
        IDialogService dialogService,
        IFileDialogService fileDialogService,
        IMessageDialogService messageDialogService) : base(dialogService)
    {
        _fileDialogService = fileDialogService;
        _messageDialogService = messageDialogService;
    }

    private string _lockerLocation;

    public string LockerLocation
    {
        get => _lockerLocation;
        set => Set(ref _lockerLocation, value);
    }

    public void BrowseLocation()
    {
        var selectedPath = _fileDialogService.GetFolder(
            Strings.ChooseLocation,
            null,
            false,
            LockerLocation,
            Strings.LockerCantBeCreatedInExistingLocker
        );

        if (!selectedPath.HasValue) return;

        // A rejected path is never written here; a valid pick made in the nested picker has
        // already set LockerLocation itself.
        if (!ValidateLocation(selectedPath))
            return;

        LockerLocation = selectedPath.Value;
    }

    private bool ValidateLocation(Core.Functional.Option<string> path)
    {
        var isValidSelection = true;

        // The three checks are independent ifs, so a single path can raise more than one warning,
        // and the last reset wins. For example, a system folder inside a locker gets two warnings
        // and ends on DefaultLockerPath.
        if (path.Value.IsInLocker() || path.Value.IsLocker())
        {
            _messageDialogService.ShowWarningMessage(Strings.LockerCantBeCreatedInExistingLocker, Strings.EvriLixTitle);
            isValidSelection = false;

            // Falls back to the parent folder, or to the path itself when it has no parent, such
            // as a drive root.
            LockerLocation = Directory.GetParent(path.Value)?.FullName ?? path.Value;
        }

        if (path.Value.IsSystemDirectory())
        {
            _messageDialogService.ShowWarningMessage(Strings.NoPermissionsForFolder, Strings.EvriLixTitle);
            isValidSelection = false;

            LockerLocation = PathConstants.DefaultLockerPath;
        }

        // Applies only while LocalDestination is true; a subclass that returns false skips this
        // check.
        if (LocalDestination && path.Value.StartsWith(PathConstants.DefaultCloudLockerPath))
        {
            _messageDialogService.ShowWarningMessage(Strings.DirectoryIsUsedForCloudLockersOnly, Strings.EvriLixTitle);
            isValidSelection = false;

            LockerLocation = PathConstants.DefaultLockerPath;
        }

        if (isValidSelection)
            return true;

        // Reopens the picker at the reset location. Returning false afterwards stops the outer
        // BrowseLocation from overwriting whatever the nested call chose.
        BrowseLocation();

        return false;
    }

    public virtual bool LocalDestination => true;
}
