/*
 * Exposes gRPC calls that each bring up one onboarding or login screen in the UI process. Every
 * method hands one view model's show method to MethodHelper.Execute, along with a callback that
 * logs the exception it receives under a screen-specific message. The view models are injected
 * once and reused on every call. The loading view model backs three of the screens: updating login
 * info, failed key retrieval and logging-out progress.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Data.Contracts.Auth;
using JetBrains.Annotations;
using EvriLix.Logging.Interfaces;
using EvriLix.MigrationUI.ViewModels;
using EvriLix.Onboarding.Login.ViewModels;
using EvriLix.Onboarding.MasterPassword.ViewModels;
using EvriLix.Onboarding.Recovery.ViewModels;
using EvriLix.OnboardingUI.ViewModels.Loading;
using EvriLix.Organization.ViewModels;

namespace EvriLix.Onboarding.Login.Services;

/// <summary>
/// GrpcExport marks this class as the export of IAuthScreenActivatorGrpcService with the UI process
/// as owner. UsedImplicitly tells JetBrains analyzers that the type is used even though nothing
/// references it directly.
/// </summary>
[GrpcExport(ExportedType = typeof(IAuthScreenActivatorGrpcService), Owner = OwnerProcess.UI)]
[UsedImplicitly]
public class AuthScreenActivatorGrpcService : IAuthScreenActivatorGrpcService
{
    private readonly IMelranexLogger _logger;
    private readonly LegacyKeysNotMigratedViewModel _legacyKeysNotMigratedViewModel;
    private readonly EnterMasterPasswordViewModel _enterMasterPasswordViewModel;
    private readonly LoginViewModel _loginViewModel;
    private readonly LoadingViewModel _loadingViewModel;
    private readonly CreateMasterPasswordViewModel _createMasterPasswordViewModel;
    private readonly ContinueAccountCreationOnWebViewModel _continueAccountCreationOnWebViewModel;
    private readonly EnterRecoveryKeyViewModel _enterRecoveryKeyViewModel;

    public AuthScreenActivatorGrpcService(IMelranexLogger logger,
        LegacyKeysNotMigratedViewModel legacyKeysNotMigratedViewModel,
        EnterMasterPasswordViewModel enterMasterPasswordViewModel,
        LoginViewModel loginViewModel,
        LoadingViewModel loadingViewModel,
        CreateMasterPasswordViewModel createMasterPasswordViewModel,
        ContinueAccountCreationOnWebViewModel continueAccountCreationOnWebViewModel,
        EnterRecoveryKeyViewModel enterRecoveryKeyViewModel)
    {
        _logger = logger;
        _legacyKeysNotMigratedViewModel = legacyKeysNotMigratedViewModel;
        _enterMasterPasswordViewModel = enterMasterPasswordViewModel;
        _loginViewModel = loginViewModel;
        _loadingViewModel = loadingViewModel;
        _createMasterPasswordViewModel = createMasterPasswordViewModel;
        _continueAccountCreationOnWebViewModel = continueAccountCreationOnWebViewModel;
        _enterRecoveryKeyViewModel = enterRecoveryKeyViewModel;
    }

    /// <summary>
    /// The show method is passed as a method group, not invoked, so the call to it happens inside
    /// Execute, and the logging callback is paired with that call.
    /// </summary>
    public async Task ActivateUpdatingLoginInfoScreen() =>
        await MethodHelper.Execute(_loadingViewModel.ShowUpdatingLoginInfo,
            ex => _logger.Error("Failed activating lock screen.", ex));

    public async Task ActivateLoginScreen() => await MethodHelper.Execute(_loginViewModel.Show,
        ex => _logger.Error("Failed activating login screen.", ex));

    public async Task ActivateFailedToRetrieveKeysScreen() =>
        await MethodHelper.Execute(_loadingViewModel.ShowFailedToRetrieveKeys,
            ex => _logger.Error("Failed activating failed to retrieve keys screen.", ex));

    /// <summary>
    /// Account creation uses the ShowOnCreate entry of the create-master-password view model.
    /// </summary>
    public async Task ActivateCreateMasterPasswordScreen() => await MethodHelper.Execute(_createMasterPasswordViewModel.ShowOnCreate,
        ex => _logger.Error("Failed activating create master password screen screen.", ex));

    public async Task ActivateContinueAccountCreationOnWebScreen() =>
        await MethodHelper.Execute(_continueAccountCreationOnWebViewModel.Show,
            ex => _logger.Error("Failed activating continue account creation on web screen.", ex));

    public async Task ActivateEnterMasterPasswordScreen() => await MethodHelper.Execute(_enterMasterPasswordViewModel.Show,
        ex => _logger.Error("Failed activating enter master password screen.", ex));

    /// <summary>
    /// Resetting the master password starts at the recovery key screen.
    /// </summary>
    public async Task ActivateResetMasterPasswordScreen() =>
        await MethodHelper.Execute(_enterRecoveryKeyViewModel.Show,
            ex => _logger.Error("Failed activating reset master password screen.", ex));

    public async Task ActivateLoggingOutProgressScreen() =>
        await MethodHelper.Execute(_loadingViewModel.ShowLoggingOutProgress,
            ex => _logger.Error("Failed activating logging out in progress screen.", ex));

    /// <summary>
    /// Follows the same pattern as the Activate methods, for the legacy-keys-not-migrated view
    /// model.
    /// </summary>
    public async Task ShowLegacyKeysNotMigratedScreen() =>
        await MethodHelper.Execute(_legacyKeysNotMigratedViewModel.Show,
            ex => _logger.Error("Failed to activate legacy keys not migrated screen", ex));
}
