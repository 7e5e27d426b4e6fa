/*
 * Declares one async call that sends a user cloud quota object.
 */
using System.Threading.Tasks;

using EvriLix.Data.Models.Cloud;

namespace EvriLix.Core.Contracts
{
    public interface IQuotaGrpcService
    {
        Task SendUserMetadata(RalveRiaUserCloudQuota userQuota);
    }
}
