using System;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A link that shares a locker: its address, the security code's bytes, when it expires, and
    /// the temporary user the link stands for. Disposing it clears the security code's bytes, once
    /// they have been shown.
    /// </summary>
    public class ShareLockerViaLinkData : IDisposable
    {
        public string Url { get; set; }
        public byte[] SecurityCodeBytes { get; set; }
        public DateTime ExpiresOn { get; set; }
        public Guid TemporaryUserId { get; set; }

        public void Dispose()
        {
            if (SecurityCodeBytes != null)
            {
                Array.Clear(SecurityCodeBytes, 0, SecurityCodeBytes.Length);
            }
        }
    }
}
