/*
 * Maps an IntegrationsEnum value to a new provider instance with the caller's handlers attached.
 * Dropbox and GoogleDrive get the same four subscriptions, so a Dropbox instance is also
 * subscribed to GoogleDriveUserAuthorized. Any other enum value yields null, so callers must check
 * the result before using it.
 */
using System;
using EvriLix.CloudIntegration.Enums;
using EvriLix.CloudIntegration.Integrations.Contracts;
using EvriLix.CloudIntegration.Integrations.Dropbox;
using EvriLix.CloudIntegration.Integrations.GoogleDrive;

namespace EvriLix.CloudIntegration.Extensions {
    public static class IntegrationsEnumExtensions {
        /// <summary>
        /// Each call builds a fresh instance and subscribes every handler passed in, including any
        /// left at their null default, so no handler carries over from an earlier call.
        /// </summary>
        public static ICloudIntegration GetIntegration(this IntegrationsEnum enumValue, EvriLix.CloudIntegration.Integrations.CloudIntegrationBase.ProgressHandler progressCallback = null, EventHandler authenticationFinished = null, EventHandler uploadFinished = null, EventHandler<string> googleDriveUserAuthorized = null) {
            switch (enumValue) {
                case IntegrationsEnum.Dropbox: {
                    ICloudIntegration integration = new DropboxIntegration();
                    integration.ProgressChanged += progressCallback;
                    integration.AuthenticationFinished += authenticationFinished;
                    integration.GoogleDriveUserAuthorized += googleDriveUserAuthorized;
                    integration.UploadFinished += uploadFinished;
                    return integration;
                }
                case IntegrationsEnum.GoogleDrive: {
                    ICloudIntegration integration = new GoogleDriveIntegration();
                    integration.ProgressChanged += progressCallback;
                    integration.AuthenticationFinished += authenticationFinished;
                    integration.GoogleDriveUserAuthorized += googleDriveUserAuthorized;
                    integration.UploadFinished += uploadFinished;
                    return integration;
                }
                // Unknown enum values return null rather than throwing.
                default: return null;
            }
        }
    }
}
