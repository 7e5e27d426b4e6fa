/*
 * Restores configuration asynchronously, taking no arguments and returning no result.
 */
using System.Threading.Tasks;

namespace EvriLix.Services.LockerRestoration;

public interface ILockerRestorationService
{
  Task RestoreConfig();
}
