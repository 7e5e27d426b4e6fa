using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core.Sharing
{
    /// <summary>
    /// Invites people who have no account to a shared file, by e-mail, through the API.
    /// </summary>
    public interface IApiUserInviteSender
    {
        Task SendInvites(IEnumerable<string> emails, string shareFileName, CancellationToken cancellationToken);
    }
}
