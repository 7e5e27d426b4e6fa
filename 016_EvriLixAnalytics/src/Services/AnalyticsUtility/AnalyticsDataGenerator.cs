/*
 * Derives an app id from the current user's numeric id by hashing its decimal text with SHA-256
 * and turning 16 bytes of the digest into a GUID string, so the same user id always gives the same
 * id.
 */
using System;
using EvriLix.Analytics.Interfaces.AnalyticsUtility;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using Sodium;

namespace EvriLix.Analytics.Services.AnalyticsUtility
{
    public class AnalyticsDataGenerator : IAnalyticsDataGenerator
    {
        private readonly CurrentUser _currentUser;

        public AnalyticsDataGenerator(CurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public bool TryGetAppId(out string appId)
        {
            // A missing session, a missing user or an id of 0 all give false with a null appId.
            if (_currentUser?.User is null || _currentUser?.User?.Id == 0)
            {
                appId = null;

                return false;
            }
            else
            {
                var userId = _currentUser.User.Id;
                var dataStr = userId.ToString();
                var dataAsBytes = CryptoHash.Sha256(dataStr);
                // The Guid constructor needs exactly 16 bytes, so only 16 of the 32 SHA-256 digest
                // bytes are used.
                var part = dataAsBytes.Copy(0, 16);
                var guid = new Guid(part);

                appId = guid.ToString();

                return true;
            }
        }
    }
}
