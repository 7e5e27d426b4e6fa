/*
 * Holds every sharing invitation view model, plus a visible subset capped at two unless the list
 * is expanded. The expanded flag's generated change hook recomputes the subset. The toggle
 * visibility and text are computed properties whose changes are announced by hand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;
using System;
using System.Linq;

namespace EvriLix.UI;

public partial class SharingInvitationsListViewModel : BaseViewModel
{
    public ObservableRangeCollection<SharingInvitationViewModel> Invitations { get; } = [];
    public ObservableRangeCollection<SharingInvitationViewModel> VisibleInvitations { get; } = [];

    public bool HasToggle => Invitations.Count > 2;
    /// <summary>
    /// While collapsed, the text carries the total count; for example, 5 invitations fill the
    /// see-all label with 5.
    /// </summary>
    public string ToggleText => IsExpanded ? Translations.SeeLessLabel : string.Format(Translations.SeeAllLabel, Invitations.Count);

    [ObservableProperty]
    private bool _isExpanded = false;

    public SharingInvitationsListViewModel(
            ISharingInvitationsService sharingInvitationsService,
            ITimeProvidersSource timeProvidersSource,
            Func<ActionableInvitation, SharingInvitationViewModel> invitationViewModelFactory,
            IExceptionHandler<SharingInvitationsListViewModel> exceptionHandler)
    {
        // Each emission rebuilds every invitation view model on the dispatcher. The old items are
        // replaced and then disposed.
        sharingInvitationsService.InvitationsObservable.ObserveOn(timeProvidersSource.Dispatcher)
            .Select(invs =>
                invs.Select(invitationViewModelFactory)
                    .ToList())
                .SubscribeHandled(invitations =>
                {
                    // The snapshot is taken before replacing, so the old items are disposed only
                    // after neither collection shows them.
                    var previous = Invitations.ToList();
                    Invitations.ReplaceRange(invitations);
                    UpdateVisibleInvitations();
                    foreach (var old in previous)
                    {
                        old.Dispose();
                    }

                    // HasToggle and ToggleText have no backing fields, so their changes must be
                    // raised explicitly after the list changes.
                    OnPropertyChanged(nameof(HasToggle));
                    OnPropertyChanged(nameof(ToggleText));
                }, exceptionHandler);
    }

    [RelayCommand]
    private void Toggle()
    {
        IsExpanded = !IsExpanded;
    }

    partial void OnIsExpandedChanged(bool value)
    {
        UpdateVisibleInvitations();
    }

    private void UpdateVisibleInvitations()
    {
        // With 2 or fewer invitations, all of them are shown whatever the flag. With 5 collapsed,
        // only the first 2 are shown.
        if (IsExpanded || Invitations.Count <= 2)
        {
            VisibleInvitations.ReplaceRange([.. Invitations]);
        }
        else
        {
            VisibleInvitations.ReplaceRange([.. Invitations.Take(2)]);
        }
        OnPropertyChanged(nameof(ToggleText));
    }
}
