/*
 * Checks whether the system tray app is running, and asks it to restart or exit.
 */
using System.Threading.Tasks;

namespace EvriLix.Services.IPC;

public interface ITrayAppStatusService
{
  bool CheckSysTrayRunning();

  Task RequestRestart();

  Task ExitApp();
}
