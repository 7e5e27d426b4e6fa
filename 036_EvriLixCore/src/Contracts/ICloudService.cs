using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Events;

namespace EvriLix.Core.Contracts
{
    public interface ICloudService
    {
        void DoShowErrorMessage(string message);

        void UpdateMetadataByFilesystem(Locker locker, ILockerContainer lockerContainer, FileSystemChangeArgs args);
    }
}
