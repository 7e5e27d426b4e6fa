/*
 * Chooses which of two view models fills the migration window. The window starts on the
 * unauthenticated container. Unlocking or creating the user's key pair switches it to the
 * migration view. A move to the Migration, Unauthenticated or ProlongedAuthenticationError state
 * switches it back. Only messages decide the content, so the migration view appears only after a
 * key-pair message, never on the Migration state alone.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

internal partial class MigrationShellViewModel : BaseViewModel,
    INotificationHandler<UserKeyPairUnlockedMessage>,
    INotificationHandler<ApplicationStateChanged>,
    INotificationHandler<UserKeyPairCreatedMessage>,
    IMainDataContext
{
    private readonly UnauthenticatedContainerViewModel _unauthenticatedContainerViewModel;
    private readonly MigrationViewModel _migrationViewModel;

    /// <summary>
    /// The constructor always assigns this, so it is never null after construction.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private BaseViewModel? _windowContentViewModel;

    public MigrationShellViewModel(
        UnauthenticatedContainerViewModel unauthenticatedContainerViewModel,
        MigrationViewModel migrationViewModel)
    {
        _migrationViewModel = migrationViewModel;
        _unauthenticatedContainerViewModel = unauthenticatedContainerViewModel;
        WindowContentViewModel = _unauthenticatedContainerViewModel;
    }

    public Task Handle(UserKeyPairUnlockedMessage notification, CancellationToken cancellationToken)
    {
        WindowContentViewModel = _migrationViewModel;
        return Task.CompletedTask;
    }

    public Task Handle(UserKeyPairCreatedMessage notification, CancellationToken cancellationToken)
    {
        WindowContentViewModel = _migrationViewModel;
        return Task.CompletedTask;
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Any other state leaves the current content as it is.
        if (notification.NewState != AppState.Migration
            && notification.NewState != AppState.Unauthenticated
            && notification.NewState != AppState.ProlongedAuthenticationError)
        {
            return Task.CompletedTask;
        }

        WindowContentViewModel = _unauthenticatedContainerViewModel;
        return Task.CompletedTask;
    }
}
