/*
 * Answers a share-via-link request for a locker id with generated link data. It requires an
 * authenticated native instance rather than an unlocked one, logs, waits three seconds, then lets
 * MapResponse build the result without calling the native layer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    internal class ShareLockerViaLinkHandler : IShareLockerViaLinkHandler
    {
        #region Fields

        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        #endregion

        #region Constructors

        public ShareLockerViaLinkHandler(INLCoreInitializer ralveRiaInitializer,
            INLCoreErrorHelper ralveRiaErrorHelper,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            this._ralveRiaErrorHelper = ralveRiaErrorHelper;
            this._logger = logger;
            this._ralveRiaErrorReporter = ralveRiaErrorReporter;
            this._ralveRiaInitializer = ralveRiaInitializer;
        }

        #endregion

        #region Methods

        public async Task<RalveRiaShareLockerViaLinkResult> ShareLockerViaLink(Guid lockerId)
        {
            if (this._ralveRiaInitializer.AuthenticatedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            this._logger.Info($"[ralveria] Generating share via link data for locker {lockerId}.");

            // Task.Delay suspends the method asynchronously for 3000 ms without holding a thread.
            await Task.Delay(3000);

            return MapResponse(null!);
        }

        #endregion

        #region HelperMethods

        private RalveRiaShareLockerViaLinkResult MapResponse(UserQuotas ralveRiaResponse, [CallerMemberName] string methodName = "")
        {
            // Each call produces fresh values: an expiry 30 seconds after the current UTC time and
            // a 16-byte security code from a new Guid. The URL suffix is the first 22 characters
            // of another Guid's Base64 text; 16 bytes give 24 Base64 characters ending in two
            // padding signs, so the cut removes exactly the padding.
            return new RalveRiaShareLockerViaLinkResult()
            {
                ShareLockerViaLinkData = new ShareLockerViaLinkData()
                {
                    ExpiresOn = DateTime.UtcNow.AddSeconds(30),
                    SecurityCodeBytes = Guid.NewGuid().ToByteArray(),
                    Url = "https://files.example/transfer/" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Substring(0, 22),
                }
            };
        }

        #endregion

    }
}
