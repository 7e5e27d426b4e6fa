/*
 * Wraps one actionable sharing invitation for display. The constructor copies its name, inviter
 * email and node type into observable properties and keeps its accept and decline delegates for
 * the two relay commands. It also subscribes to the invitation's progress stream through the
 * dispatcher, so Progress is set on the dispatcher's thread. Dispose ends that subscription.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.UI.Core;

namespace EvriLix.UI.ActivityList.ViewModels;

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
        Name = invitation.Name;
        Inviter = invitation.Email;
        NodeType = invitation.NodeType;
        _acceptFunc = invitation.Accept;
        _declineFunc = invitation.Decline;
        _subscription = invitation.Progress.ObserveOn(timeProvidersSource.Dispatcher)
                                  .Subscribe(progress => Progress = progress);
    }

    [RelayCommand]
    public async Task Accept()
    {
        // Awaits the invitation's own delegate, so any exception it throws propagates out of this
        // method.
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
