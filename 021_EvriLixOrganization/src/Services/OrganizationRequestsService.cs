/*
 * Handles organization invite messages from the systray channel and, once the master password is
 * entered, makes sure a root folder key pair exists. Process sends each message type to an accept
 * or decline handler, which passes the message data to the user's organization repositories and
 * reports errors through the logger and a self-notification. Initialize must run first so the root
 * folder check is attached to the current user's MasterPasswordEntered event. That check looks up
 * the root folder private key and, when the lookup fails, generates new keys, sends their
 * encrypted parts to the API and marks the root folder as having a generated key.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Api.EvriLixApi;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Communication.Models.Organization;
using EvriLix.Core.Communication.Responses;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Services;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts.Keys;
using EvriLix.Data.Contracts.Organization;
using EvriLix.Data.Contracts.User;
using EvriLix.Data.Models.Organization;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Organization.Services
{
    [AppScope(Scope.Background, true, AppUsing.MelranexVpnEnterprise)]
    public partial class OrganizationRequestsService : IOrganizationRequestsService, IFeatureService
    {
        /// <summary>
        /// Supplies the organization repositories, the user settings and the API client used by the
        /// handlers below.
        /// </summary>
        private readonly CurrentUser _currentUser;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly IInstanceLoader _instanceLoader;
        private readonly IItemKeyService _itemKeyService;
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// The feature always reports itself as enabled, with no condition.
        /// </summary>
        public bool IsEnabled => true;

        public OrganizationRequestsService(CurrentUser currentUser, IInstanceLoader instanceLoader,
            IItemKeyService itemKeyService, ICommunicationService communicationService)
        {
            _currentUser = currentUser;
            _instanceLoader = instanceLoader;
            _itemKeyService = itemKeyService;
            _communicationService = communicationService;
        }

        /// <summary>
        /// Removing the handler before adding it leaves exactly one subscription even if Initialize
        /// runs more than once, so the root folder check runs once per password entry.
        /// </summary>
        public Task Initialize()
        {
            _currentUser.MasterPasswordEntered -= CheckForRootFolder;
            _currentUser.MasterPasswordEntered += CheckForRootFolder;
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Message types not listed here are ignored, and every path returns an empty JsonResponse,
        /// so callers get no success or error detail from this method.
        /// </summary>
        public async Task<JsonResponse> Process(ProxyMessage message)
        {
            switch ((SystrayMessageTypeEnum)message.MessageType)
            {
                case SystrayMessageTypeEnum.CheckPendingInvites:
                    CheckPendingInvites();
                    break;
                case SystrayMessageTypeEnum.AcceptInvite:
                    await AcceptInvite(message);
                    break;
                case SystrayMessageTypeEnum.DeclineInvite:
                    await DeclineInvite(message);
                    break;
            }

            return new JsonResponse();
        }
        
        /// <summary>
        /// The invite identifier is the string form of message.Data. It goes first to the
        /// user-organizations repository and then to the organizations repository, and each error
        /// result is logged and answered with a ShowNotificationSelf message that carries an empty
        /// payload.
        /// </summary>
        private async Task AcceptInvite(ProxyMessage message)
        {
            var inviteResult = await _currentUser.UserOrganizationsRepository.AcceptInvite(message.Data.ToString());
            if (inviteResult.IsError)
            {
                _logger.Error(inviteResult.Error, inviteResult.ErrorMessage);
                await _communicationService.SendMessageWithPayloadAsync(new JsonResponse(), SystrayMessageTypeEnum.ShowNotificationSelf);
            }
                
            var inviteAccepted = await _currentUser.OrganizationsRepository.AcceptInvite(message.Data!.ToString());
            if (inviteAccepted.IsError)
            {
                _logger.Error(inviteAccepted.Error, inviteAccepted.ErrorMessage);
                await _communicationService.SendMessageWithPayloadAsync(new JsonResponse(), SystrayMessageTypeEnum.ShowNotificationSelf);
            }
        }
        
        /// <summary>
        /// Only the user-organizations repository is called here, unlike in AcceptInvite.
        /// </summary>
        private async Task DeclineInvite(ProxyMessage message)
        {
            var inviteResult = await _currentUser.UserOrganizationsRepository.DeclineInvite(message.Data.ToString());
            if (inviteResult.IsError)
            {
                _logger.Error(inviteResult.Error, inviteResult.ErrorMessage);
                await _communicationService.SendMessageWithPayloadAsync(new JsonResponse(), SystrayMessageTypeEnum.ShowNotificationSelf);
            }
        }

        /// <summary>
        /// Runs as the MasterPasswordEntered handler, and keys are generated only when fetching the
        /// root folder private key returns an error.
        /// </summary>
        private async void CheckForRootFolder()
        {
            var privateKeyResult = await _itemKeyService.GetRootFolderPrivateKey().AnyContext();
            if (privateKeyResult.IsError)
            {
                var result = await _itemKeyService.GenerateAndSaveRootFolderKeys(Guid.NewGuid());
                if (result.Succeeded)
                {
                    var rootFolder = await _instanceLoader.GetRootAsync().AnyContext();
                    // The encrypted key, its nonce and its tag are read back from user settings
                    // under these names and sent to the server as the root folder's keys.
                    var folderKeyEncrypted = await _currentUser.Current!.UserSettings.GetModelAsync("rootFolderKeyEncrypted");
                    var folderKeyEncryptedNonce = await _currentUser.Current!.UserSettings.GetModelAsync("rootFolderKeyEncryptedNonce");
                    var folderKeyNonceTag = await _currentUser.Current!.UserSettings.GetModelAsync("rootFolderKeyNonceTag");
                    var keys = new Keys
                    {
                        PrivateKeyEncrypted = folderKeyEncrypted.Value,
                        PrivateKeyEncryptedNonce = folderKeyEncryptedNonce.Value,
                        PrivateKeyTag = folderKeyNonceTag.Value
                    };
                    var data = new EditRootFolderRequest(keys);
                    await _currentUser.Current!.Api!.UserKeysV2!.EditRootFolder(data);
                    // The flag is set and saved only after the server call, and a failed save is
                    // only logged by writing its exception message.
                    rootFolder!.GeneratedRootFolderKey = true;
                    var vaultResult = await _instanceLoader.SaveRootAsync(rootFolder).AnyContext();
                    if (vaultResult.Succeeded == false)
                    {
                        var ex = vaultResult.Exception;
                        _logger.Error(ex!.Message);
                    }
                }
            }
        }
    }
}
