/*
 * Declares the single operation that moves a locker to a destination path while converting it
 * between cloud and local.
 */
using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.SysTray.Services.Communication;

namespace EvriLix.SysTray.Services
{
    public interface ILockerConversionService
    {
        Task ConvertLocker(Locker lockerToConvert, string destination, CommunicationService communicationService);
    }
}
