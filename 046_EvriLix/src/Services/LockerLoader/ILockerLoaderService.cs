/*
 * Loads a locker asynchronously; isFirstLoad defaults to false.
 */
using System.Threading.Tasks;

namespace EvriLix.Services.LockerLoader;

public interface ILockerLoaderService
{
  Task LoadLocker(bool isFirstLoad = false);
}
