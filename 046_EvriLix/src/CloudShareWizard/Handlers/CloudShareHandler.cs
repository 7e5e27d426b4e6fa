/*
 * Shares a locker container to a cloud storage account. A message selects the integration, and
 * Initialize builds an ICloudIntegration client wired to this handler's progress, upload-finished
 * and authorization callbacks; every later call acts on that client and on the integration chosen
 * last. Tokens are stored encrypted through ICloudApp under a per-integration key and are read
 * back before each upload. OAuth redirects are accepted only when their state equals this
 * instance's Guid followed by the current user's id, and the returned code is then exchanged for a
 * token. Progress and completion reach the view models as event-aggregator messages published on
 * the UI thread.
 */
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.SystemBase.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.CloudIntegration.Integrations.Contracts;
using EvriLix.Shell.Messages;
using System.Threading;
using System.IO;
using System.Windows;
using EvriLix.Logging.Interfaces;
using EvriLix.Application.Abstract;
using EvriLix.CloudIntegration.Models;
using EvriLix.CloudShareWizard.Messages;
using EvriLix.Core.Contracts;
using EvriLix.Logging;
using EvriLix.Core.Extensions;
using EvriLix.CloudIntegration.Extensions;
using EvriLix.CloudIntegration.Enums;
using EvriLix.Core.UserSession;
using EvriLix.Core.Settings;
using EvriLix.Logging.Enums;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Defaults;

namespace EvriLix.CloudShareWizard.Handlers
{
    [AppScope]
    public class CloudShareHandler :
        IHandle<CloudShareIntegrationTypeMessage>,
        IHandle<CloudShareUsersListMessage>,
        IHandle<RevokeCloudTokenMessage>,
        IHandle<DropboxAccountTokenMessage>,
        IHandle<AcceptGoogleDriveAuthorizationMessage>
    {
        private readonly CurrentUser _currentUser;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly IMessageDialogService _messageDialogService;
        private readonly ICloudApp _cloudApp;
        /// <summary>
        /// Null until Initialize runs, so IsRedirectUri, IsTokenValid, UploadCurrentLocker and
        /// GetNewIntegrationToken need an integration message to have arrived first.
        /// </summary>
        private ICloudIntegration integrationClient;
        /// <summary>
        /// While null, GetIntegrationType returns null, GetIntegrationToken returns an empty
        /// string, and the key and token-storage switches throw.
        /// </summary>
        private IntegrationsEnum? integration;
        private IEnumerable<string> sharedUsers;
        /// <summary>
        /// Generated once per handler instance and sent as the prefix of the OAuth state, so a
        /// redirect carrying any other Guid is ignored.
        /// </summary>
        private readonly Guid state = Guid.NewGuid();
        /// <summary>
        /// Custom DateTime format for the folder each upload is placed in, so every upload lands in
        /// its own timestamped folder.
        /// </summary>
        private const string UploadFolderNameFormat = "yyyy_MM_dd_HH_mm_ss";
        private string _shareUrl;
        public string SharedLink { get => _shareUrl; }
        private ILockerContainer _lockerContainer;

        public CloudShareHandler(CurrentUser currentUser, IEventAggregator eventAggregator, IMessageDialogService messageDialogService, ICloudApp cloudApp)
        {
            _currentUser = currentUser;
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;
            _cloudApp = cloudApp;
        }

        /// <summary>
        /// Replaces both the selection and the client on every call; null is passed for the second
        /// callback slot.
        /// </summary>
        private void Initialize(IntegrationsEnum integrationEnumValue)
        {
            integration = integrationEnumValue;
            integrationClient = integrationEnumValue.GetIntegration(IntegrationClient_ProgressChanged, null, IntegrationClient_UploadFinished, GoogleDriveUserAuthorized);
        }

        /// <summary>
        /// Authorization callback from the client; it stores the received token under the key of
        /// the currently selected integration.
        /// </summary>
        private void GoogleDriveUserAuthorized(object sender, string token)
        {
            SetIntegrationToken(token);
        }

        /// <summary>
        /// The sender's string form is taken as the share link and published to the success screen,
        /// whose handler in CloudShareConfirmViewModel cancels the token source.
        /// </summary>
        private void IntegrationClient_UploadFinished(object sender, EventArgs e)
        {
            _shareUrl = sender.ToString();
            _eventAggregator.PublishOnUIThread(new ShowCloudShareSuccessScreenMessage(_shareUrl));
        }

        /// <summary>
        /// Uploads container.Path to a remote file named
        /// "/&lt;timestamp&gt;/&lt;ExtendedName&gt;.zip". When no token is stored, the empty string
        /// is passed to the upload unchanged.
        /// </summary>
        public async Task UploadCurrentLocker(CancellationToken cancellationToken, ILockerContainer container)
        {
            _lockerContainer = container;

            var token = await GetIntegrationToken();
            await integrationClient.Upload(token, container.Path, "/" + DateTime.Now.ToString(UploadFolderNameFormat) + "/" + container.ExtendedName + ".zip", cancellationToken);
        }

        /// <summary>
        /// The state string is the Guid followed by the user id; with user id 42 it is 36 Guid
        /// characters plus "42", so 38 in all. Dropbox also gets the configured API key. Exceptions
        /// are shown and logged, not rethrown, and with no integration selected nothing happens.
        /// </summary>
        public async Task GetNewIntegrationToken()
        {
            try
            {
                switch (integration)
                {
                    case IntegrationsEnum.Dropbox:
                        integrationClient.GetToken(GetIntegrationKey(), $"{state}{_currentUser.User.Id}");
                        break;
                    case IntegrationsEnum.GoogleDrive:
                        await integrationClient.GetToken($"{state}{_currentUser.User.Id}");
                        break;
                }
                
            }
            catch (Exception e)
            {
                _messageDialogService.ShowErrorMessage("There was an error when trying to authenticate with Dropbox, please try again.");
                _logger.Error("Dropbox error: " + e.Message, e, MelranexLoggerScope.Appwide);
            }
        }

        public virtual bool IsRedirectUri(Uri uri)
        {
            return integrationClient.IsRedirectUri(uri);
        }

        public async Task<bool> IsTokenValid(string token)
        {
            return await integrationClient.IsTokenValid(token);
        }

        public string GetIntegrationType()
        {
            return integration?.ToDisplayName();
        }

        /// <summary>
        /// Relays each client progress report to the UI thread, where CloudShareProgressViewModel
        /// adds it to its bar.
        /// </summary>
        private void IntegrationClient_ProgressChanged(ProgressMessage message, EventArgs e)
        {
            _eventAggregator.PublishOnUIThread(new CloudShareProgressChangeMessage(message));
        }

        public async Task<string> GetIntegrationToken()
        {
            switch (integration)
            {
                case IntegrationsEnum.Dropbox:
                    return await RetrieveIntegrationToken(Constants.DropBoxAccessTokenStorageKey);
                case IntegrationsEnum.GoogleDrive:
                    return await RetrieveIntegrationToken(Constants.GoogleDriveRefreshTokenStorageKey);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A failed read is logged and becomes an empty string, so callers see the same result as
        /// for an empty stored value.
        /// </summary>
        public async Task<string> RetrieveIntegrationToken(string key)
        {
            Result<DecryptedValueResponse> result = await _cloudApp.RetrieveDecryptedStorageValue(key);
            if (!result.Success)
            {
                _logger.Error($"Failed retrieving decrypted storage value {key}: {result.Error}");
                return string.Empty;
            }

            return result.Value.StorageValue;
        }

        /// <summary>
        /// An empty string is accepted, and that is how UnlinkCloudAccount clears an account; null
        /// throws, and so does an unselected integration.
        /// </summary>
        public void SetIntegrationToken(string token)
        {
            if (token is null)
            {
                throw new ArgumentNullException(nameof(token), "Token cannot be null.");
            }

            string key = integration switch
            {
                IntegrationsEnum.Dropbox => Constants.DropBoxAccessTokenStorageKey,
                IntegrationsEnum.GoogleDrive => Constants.GoogleDriveRefreshTokenStorageKey,
                _ => throw new Exception("Integration enum value not found."),
            };
            // The store is not awaited, so the method returns at once; the continuation publishes
            // the menu update whether the store succeeded or faulted.
            _ = _cloudApp.AddEncryptedStorageValue(key, token).ContinueWith(t =>
            {
                _eventAggregator.PublishOnBackgroundThread(new UpdateUnlinkCloudAccountMenuMessage(integration));
            });
        }

        private string GetIntegrationKey()
        {
            return integration switch
            {
                IntegrationsEnum.Dropbox => SettingsManager.GlobalSettings?.DropboxApiKey?.Value,
                IntegrationsEnum.GoogleDrive => SettingsManager.GlobalSettings?.GoogleDriveClientId?.Value,
                _ => throw new Exception("Integration enum value not found."),
            };
        }

        private string GetIntegrationSecret()
        {
            return integration switch
            {
                IntegrationsEnum.Dropbox => SettingsManager.GlobalSettings?.DropboxApiSecret?.Value,
                IntegrationsEnum.GoogleDrive => SettingsManager.GlobalSettings?.GoogleDriveClientSecret.Value,
                _ => throw new Exception("Integration enum value not found."),
            };
        }

        /// <summary>
        /// Declining changes nothing; confirming overwrites the stored token with an empty string
        /// and fires an analytics event.
        /// </summary>
        private void UnlinkCloudAccount()
        {
            var confirmation = _messageDialogService.ConfirmMessage(string.Format("Do you really want to unlink your {0} account?", integration.ToDescription()), "");

            if (confirmation)
            {
                SetIntegrationToken(string.Empty);

                AnalyticsTriggers.FireEvent(AnalyticsCategory.Settings, AnalyticsAction.SharingUnlinkCloud, integration.ToDisplayName());
            }
        }

        public Task HandleAsync(CloudShareIntegrationTypeMessage message, CancellationToken cancellationToken)
        {
            Initialize(message.Integration);
            return Task.CompletedTask;
        }

        public Task HandleAsync(CloudShareUsersListMessage message, CancellationToken cancellationToken)
        {
            sharedUsers = message.SharedUsers;
            return Task.CompletedTask;
        }

        public Task HandleAsync(RevokeCloudTokenMessage message, CancellationToken cancellationToken)
        {
            UnlinkCloudAccount();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forces the Dropbox integration first, so the redirect check and the code exchange use a
        /// Dropbox client. The state needs at least 37 characters, 36 for the Guid's default string
        /// form plus at least one digit of user id; a state of the Guid followed by "42" splits
        /// into that Guid and 42. A wrong user or Guid returns with no message. A match exchanges
        /// the code, stores the token and brings the app forward to the confirm screen.
        /// </summary>
        public async Task HandleAsync(DropboxAccountTokenMessage message, CancellationToken cancellationToken)
        {
            Initialize(IntegrationsEnum.Dropbox);

            var uri = message.Uri;

            if (!IsRedirectUri(uri))
            {
                return;
            }

            var parseResult = integrationClient.ParseRedirectUri(message.Uri);

            if (string.IsNullOrWhiteSpace(parseResult["code"]) || string.IsNullOrWhiteSpace(parseResult["state"]) || parseResult["state"].Length < 37)
            {
                _messageDialogService.ShowErrorMessage("Dropbox OAuth redirect URI is not valid.");
                return;
            }

            Guid.TryParse(parseResult["state"].Substring(0, 36), out Guid receivedState);
            int.TryParse(parseResult["state"].Substring(36), out int userId);

            if (userId != _currentUser.User.Id)
            {
                return;
            }

            if (state != receivedState)
            {
                return;
            }

            string accessToken = string.Empty;
            try
            {
                // An exception from the exchange, or from the synchronous part of
                // SetIntegrationToken, is shown and ends the handler before the UI messages are
                // sent.
                accessToken = await integrationClient.GetTokenByCode(parseResult["code"], GetIntegrationKey(), GetIntegrationSecret());

                SetIntegrationToken(accessToken);
            }
            catch (Exception e)
            {
                _messageDialogService.ShowErrorMessage("Authentication error: " + e.Message);
                return;
            }

            _eventAggregator.PublishOnUIThread(new BringToFrontMessage(false));
            _eventAggregator.PublishOnUIThread(new ShowCloudShareConfirmMessage());
        }

        /// <summary>
        /// Same flow as the Dropbox handler but for Google Drive: the code is exchanged with the
        /// Google Drive client id and secret, and the token is stored under the Google Drive key.
        /// </summary>
        public async Task HandleAsync(AcceptGoogleDriveAuthorizationMessage message, CancellationToken cancellationToken)
        {
            Initialize(IntegrationsEnum.GoogleDrive);

            var uri = message.Uri;
            if (!IsRedirectUri(uri))
            {
                return;
            }

            var parseResult = integrationClient.ParseRedirectUri(message.Uri);

            if (string.IsNullOrWhiteSpace(parseResult["code"])
                || string.IsNullOrWhiteSpace(parseResult["state"])
                || parseResult["state"].Length < 37)
            {
                _messageDialogService.ShowErrorMessage("Google Drive OAuth redirect URI not valid.");
                return;
            }

            Guid.TryParse(parseResult["state"].Substring(0, 36), out Guid receivedState);
            int.TryParse(parseResult["state"].Substring(36), out int userId);

            if (userId != _currentUser.User.Id)
            {
                return;
            }

            if (state != receivedState)
            {
                return;
            }

            string accessToken = string.Empty;
            try
            {
                accessToken = await integrationClient.GetTokenByCode(parseResult["code"], GetIntegrationKey(), GetIntegrationSecret());
                SetIntegrationToken(accessToken);
            }
            catch (Exception e)
            {
                _messageDialogService.ShowErrorMessage("Authentication error: " + e.Message);
                return;
            }

            _eventAggregator.PublishOnUIThread(new BringToFrontMessage(false));
            _eventAggregator.PublishOnUIThread(new ShowCloudShareConfirmMessage());
        }
    }
}
