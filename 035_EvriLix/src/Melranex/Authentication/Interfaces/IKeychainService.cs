/*
 * Contract for deriving a salted key from a master password and for checking that password against
 * a user's stored keychain.
 */
using Melranex.SecureData;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Models;

namespace Melranex.Authentication.Interfaces
{
    public interface IKeychainService
    {
        SecureValue ExtendPassword(SecureValue password, IUser user);

        Result ValidateMasterPassword(SecureValue password, IUser user, UserKeyChain keychain);
    }
}
