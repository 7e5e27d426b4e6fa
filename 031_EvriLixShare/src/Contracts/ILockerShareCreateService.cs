/*
 * Declares sharing a locker with an array of recipient strings at one permission level and
 * returning the resulting share entries.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface ILockerShareCreateService
{
    Task<Result<SharableItemData[]>> Share(Locker shareLocker, string[] recipients, AclEnum permissions);
}
