/*
 * Declares access to the user's groups: a UserGroups array, an asynchronous fetch reporting a
 * Result, and a lookup of modified groups.
 */
using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Data.Tray.Contracts.Organizations;

public interface IOrganizationGroupsManager
{
    VaultGroupItem[] UserGroups { get; }
    Task<Result> FetchUserGroups();
    OrganizationGroup[] GetModifiedGroups();
}
