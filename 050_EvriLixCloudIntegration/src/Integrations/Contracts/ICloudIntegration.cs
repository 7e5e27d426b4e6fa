/*
 * Declares the operations a cloud storage integration exposes: getting, checking and revoking
 * tokens, recognising and parsing the authorization redirect URI, and cancellable uploads, plus
 * events that report progress and completion.
 */
using EvriLix.CloudIntegration.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.CloudIntegration.Integrations.Contracts
{
    public interface ICloudIntegration
    {
        /// <summary>
        /// The progress delegate type is nested in CloudIntegrationBase, so this interface relies
        /// on that class.
        /// </summary>
        event CloudIntegrationBase.ProgressHandler ProgressChanged;

        event EventHandler AuthenticationFinished;

        event EventHandler UploadFinished;

        event EventHandler<string> GoogleDriveUserAuthorized;

        Task Upload(string token, string pathToUpload, string cloudPath, CancellationToken cancellationToken);

        void GetToken(string apiSecret, string state);

        Task GetToken(string state);

        Dictionary<string, string> ParseRedirectUri(Uri uri);

        bool IsRedirectUri(Uri uri);

        Task<bool> IsTokenValid(string token);

        Task<string> GetTokenByCode(string code, string apiKey, string apiSecret);

        Task RevokeToken(string token);
    }
}
