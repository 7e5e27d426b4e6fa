using EvriLix.Data.Models;
using EvriLix.Data.Update.Enums;

namespace EvriLix.Data.Update.Models
{
    /// <summary>
    /// Which forced-update screen the application shows, and the release it is about, if known.
    /// </summary>
    public class ForceUpdateInformation
    {
        public ForceUpdateScreen Screen { get; set; }
        public ReleaseInfo ReleaseInfo { get; set; }

        public ForceUpdateInformation(ForceUpdateScreen screen, ReleaseInfo releaseInfo)
        {
            Screen = screen;
            ReleaseInfo = releaseInfo;
        }
    }
}
