/*
 * Declares the backend call that changes an identity key's permissions, stamped with a
 * caller-supplied timestamp.
 */
using EvriLix.Share.Models;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface ILockerPermissionsApiClient
{
    Task ChangePermissions(string timestamp, Guid identityKeyId, PermissionsChangeRequest request);
}
