/*
 * Records a locker's size in bytes and publishes locker information.
 */
using System.Threading.Tasks;

namespace EvriLix.Services.LockerSizeUpdate;

public interface ILockerSizeUpdateService
{
  Task UpdateLockerSize(System.Guid lockerId, long lockerSizeBytes);

  Task PublishLockerInfo();
}
