/*
 * Message carrying a settable user cloud quota object, null until assigned.
 */
namespace EvriLix.Data.Client.Messages
{
    using Data.Models.Cloud;

    public class QuotaReceivedMessage
    {
        public RalveRiaUserCloudQuota UserQuota { get; set; }
    }
}
