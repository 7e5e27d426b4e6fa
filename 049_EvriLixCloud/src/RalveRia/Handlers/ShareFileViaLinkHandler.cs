/*
 * Creates a share link for one locker file, with an expiry fourteen days from the request and a
 * count limit of 1. ShareFileViaLink requires an unlocked instance, computes the UTC expiry and
 * runs the blocking native call off the calling thread. MapResponse then turns the native response
 * into either the link data or a reported, converted error.
 */
using System;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    /// <summary>
    /// Wraps the native share-via-link call and maps its response into an
    /// RalveRiaShareFileViaLinkResult, reporting any native error instead of throwing.
    /// </summary>
    internal class ShareFileViaLinkHandler : IShareFileViaLinkHandler
    {
        /// <summary>
        /// Passed as the native call's count limit on every share; callers cannot change it.
        /// </summary>
        private const int DEFAULT_COUNT_LIMIT = 1;
        private static readonly TimeSpan DEFAULT_EXPIRY_TIME = TimeSpan.FromDays(14);
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;

        public ShareFileViaLinkHandler(INLCoreInitializer ralveRiaInitializer,
            IMelranexLogger logger,
            INLCoreErrorHelper ralveRiaErrorHelper,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaInitializer = ralveRiaInitializer;
            _logger = logger;
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        /// <summary>
        /// Throws RalveRiaNotInitializedException when no unlocked instance exists; native errors
        /// come back as an unsuccessful result instead.
        /// </summary>
        public async Task<RalveRiaShareFileViaLinkResult> ShareFileViaLink(Guid lockerId, Guid fileId)
        {
            if (_ralveRiaInitializer.UnlockedInstance is null)
                throw new RalveRiaNotInitializedException();

            _logger.Debug($"[ralveria] Sharing file `{fileId}` from locker `{lockerId}`.", MelranexLoggerScope.FileProtect);

            // Expiry is measured from the time of the request and computed before the task is
            // queued: a call at 09:00 UTC yields 09:00 UTC fourteen days later.
            DateTime expiryDate = DateTime.UtcNow.Add(DEFAULT_EXPIRY_TIME);
            var i = await Task.Run(() =>
            {
                return _ralveRiaInitializer.UnlockedInstance.ShareFileViaLink(lockerId.ToString(),
                    fileId.ToString(), expiryDate, DEFAULT_COUNT_LIMIT);
            });

            return MapResponse(i);
        }

        private RalveRiaShareFileViaLinkResult MapResponse(ralveria_bridge.ShareViaLinkRes shareViaLinkResponse,
            [CallerMemberName] string methodName = "")
        {
            if (shareViaLinkResponse.Error.IsErrorState())
            {
                _logger.Warning($"RalveRia error while sharing file via link, error code {shareViaLinkResponse.Error.Code}, message: {shareViaLinkResponse.Error.Message}");
                _ralveRiaErrorReporter.ReportError(shareViaLinkResponse.Error, methodName);
                return new RalveRiaShareFileViaLinkResult
                {
                    Success = false,
                    Error = _ralveRiaErrorHelper.GenerateRalveRiaError(shareViaLinkResponse.Error.Code)
                };
            }

            // A missing or malformed IdentityId does not fail the share. TryParse leaves
            // parsedGuid as Guid.Empty, and that value becomes TemporaryUserId.
            Guid.TryParse(shareViaLinkResponse.IdentityId, out var parsedGuid);
            return new RalveRiaShareFileViaLinkResult
            {
                ShareFileViaLinkData = new ShareFileViaLinkData
                {
                    ExpiresOn = DateTime.SpecifyKind(shareViaLinkResponse.ExpirationDate, DateTimeKind.Utc),
                    Url = shareViaLinkResponse.ShareUrl,
                    SecurityCode = shareViaLinkResponse.Otp,
                    TemporaryUserId = parsedGuid
                }
            };
        }
    }
}
