/*
 * Presents one sharing invitation. It copies the invitation's name, inviter email and node type,
 * mirrors its progress stream, and forwards accept and decline to the invitation's own delegates.
 * The progress subscription lives until Dispose is called.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;
using System;
using System.Threading.Tasks;

namespace EvriLix.UI;

public partial class SharingInvitationViewModel : BaseViewModel, IDisposable
{
    private readonly IDisposable _subscription;
    private readonly Func<Task> _acceptFunc;
    private readonly Func<Task> _declineFunc;

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private string _inviter;

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private NodeType _nodeType;

    public SharingInvitationViewModel(ActionableInvitation invitation, ITimeProvidersSource timeProvidersSource)
    {
        Name     = invitation.Name;
        Inviter  = invitation.Email;
        NodeType = invitation.NodeType;
        _acceptFunc = invitation.Accept;
        _declineFunc = invitation.Decline;

        // Progress values are moved onto the dispatcher before the observable property is set, so
        // its change notifications are raised there.
        _subscription = invitation
                        .Progress
                        .ObserveOn(timeProvidersSource.Dispatcher)
                        .Subscribe(progress => { Progress = progress; });
    }

    /// <summary>
    /// The generated async command simply awaits the stored accept delegate, and Decline below does
    /// the same for the decline delegate.
    /// </summary>
    [RelayCommand]
    public async Task Accept()
    {
        await _acceptFunc();
    }

    [RelayCommand]
    public async Task Decline()
    {
        await _declineFunc();
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
