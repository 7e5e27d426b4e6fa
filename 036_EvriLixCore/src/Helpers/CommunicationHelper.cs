using System.Linq;
using System.Text.RegularExpressions;
using Melranex.Communication.Ipc.Core.Utils;

namespace EvriLix.Core.Helpers
{
    public static class CommunicationHelper
    {
        /// <summary>
        /// True while the other program serves its communication channel, i.e. its named pipe exists.
        /// </summary>
        public static bool IsOtherAppActive(string channelName)
        {
            return PipeTools.GetPipes(Regex.Escape(channelName)).Any();
        }
    }
}
