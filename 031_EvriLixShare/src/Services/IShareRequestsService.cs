/*
 * Extends IFeatureService with one asynchronous hook, OnAfterMigrationToIdentity, which returns a
 * bare Task.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;

namespace EvriLix.Share.Services
{
    public interface IShareRequestsService : IFeatureService
    {
        Task OnAfterMigrationToIdentity();
    }
}
