/*
 * Asynchronous conversion from a source path to a locker path, yielding a string.
 */
namespace EvriLix.Data.Client.Contracts
{
    using System.Threading.Tasks;

    using EvriLix.Data.Enums;

    public interface ILockerCreationService
    {
        Task<string> ConvertToLocker(string lockerPath, string sourcePath, ConvertToLockerType type);
    }
}
