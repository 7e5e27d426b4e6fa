/*
 * Declares two asynchronous notification contracts. One pushes a changed array of organization
 * groups. The other reports a share link generated for a file, and a locker updated by its id.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Core.Contracts
{
    public interface IClientGrpcOrganizationEventsBroadcaster
    {
        Task NotifyOrganizationGroupsChanged(OrganizationGroup[] organizationGroups);
    }

    public interface IClientGrpcShareEventsBroadcaster
    {
        Task NotifyShareFileViaLinkGenerated(Guid fileId, ShareFileViaLinkData shareViaLinkData);
        Task NotifyLockerItemUpdated(Guid lockerId);
    }
}
