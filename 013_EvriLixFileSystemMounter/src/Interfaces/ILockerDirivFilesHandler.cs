/*
 * Contract for an asynchronous step over an encrypted locker path that takes the volume key bytes
 * and returns a Result.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.FileSystem.Mounter.Interfaces
{
    public interface ILockerDirivFilesHandler
    {
        Task<Result> FixDirivFiles(string encryptedLockerPath, byte[] volumeKeyBytes);
    }
}
