using EvriLix.Analytics.Services;
using EvriLix.Logging.Enums;

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// Set app id for moose analytics library
    /// </summary>
    public class UserContextSetter
    {
        /// <summary>
        /// Set app id
        /// </summary>
        /// <param name="appId"></param>
        public static void SetAppId(string appId)
        {
            // The native result is not returned or checked, so a failed set goes unnoticed here.
            moosedalneriocsharp.dalnerio_set_context_user_fp(appId);
        }
    }
}
