using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// The signed-in user's account: ids, email, plan, the salt of the master password's key and
    /// the cloud that stores the user's lockers.
    /// </summary>
    public interface IUser
    {
        int Id { get; set; }
        Guid Uuid { get; set; }
        string Email { get; set; }
        UserPlan UserPlan { get; set; }
        byte[] Salt { get; set; }
        string CloudUri { get; set; }
        bool IsVerified { get; set; }
        int TestGroup { get; }
        OrganizationUser OrganizationUser { get; set; }
        UserOrganizationInvite[] OrganizationInvites { get; set; }
    }
}
