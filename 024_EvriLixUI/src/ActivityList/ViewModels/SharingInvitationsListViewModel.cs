/*
 * Keeps the sharing invitations panel in step with the service's invitation stream and controls
 * how many invitations are shown. Each emission replaces the whole Invitations collection.
 * VisibleInvitations is then recomputed as either every invitation or only the first two,
 * depending on the expanded flag that the command flips. The toggle is exposed only when there are
 * more than two invitations.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared;
using EvriLix.UI.Collections;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI.ActivityList.ViewModels;

public partial class SharingInvitationsListViewModel : BaseViewModel
{
    public ObservableRangeCollection<SharingInvitationViewModel> Invitations { get; } = new();
    public ObservableRangeCollection<SharingInvitationViewModel> VisibleInvitations { get; } = new();

    [ObservableProperty]
    private bool _isExpanded;

    public SharingInvitationsListViewModel(
        ISharingInvitationsService sharingInvitationsService,
        ITimeProvidersSource timeProvidersSource,
        Func<Shared.Data.Models.Sharing.ActionableInvitation, SharingInvitationViewModel> invitationViewModelFactory,
        IExceptionHandler<SharingInvitationsListViewModel> exceptionHandler)
    {
        // Invitation view models are built on the dispatcher, then swapped in as one range, so the
        // bound list changes in a single step; the replaced ones are disposed.
        Shared.Extensions.ReactiveExtensions.SubscribeHandled(sharingInvitationsService.InvitationsObservable.ObserveOn(timeProvidersSource.Dispatcher).Select(invs => invs.Select(invitationViewModelFactory).ToList()), invitations =>
        {
            // The old items are copied before ReplaceRange so they can be disposed once neither
            // bound collection holds them.
            var previous = Invitations.ToList();
            Invitations.ReplaceRange(invitations);
            UpdateVisibleInvitations();
            foreach (var old in previous)
            {
                old.Dispose();
            }
            // These computed properties depend on the invitation count, which raises no
            // notification for them on its own.
            OnPropertyChanged(nameof(HasToggle));
            OnPropertyChanged(nameof(ToggleText));
        }, exceptionHandler);
    }

    public bool HasToggle => Invitations.Count > 2;
    public string ToggleText => IsExpanded
        ? Translations.SeeLessLabel
        : string.Format(Translations.SeeAllLabel, Invitations.Count);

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
        // With five invitations and the panel collapsed, only the first two are shown and the
        // label is the see-all text formatted with 5. Expanding shows all five and switches the
        // label to the see-less text.
        if (IsExpanded || Invitations.Count <= 2)
        {
            VisibleInvitations.ReplaceRange(Invitations.ToList());
        }
        else
        {
            VisibleInvitations.ReplaceRange(Invitations.Take(2).ToList());
        }

        OnPropertyChanged(nameof(ToggleText));
    }
}
