/*
 * Contract for starting the application window, bringing it to the front, running locker or
 * launch-argument commands, refreshing the Mfa status and handling error states.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models;

namespace EvriLix.Application.Interfaces;

public interface IApplicationWindowManager
{
  Task StartApp(LaunchArguments launchArguments);

  void BringToFront();

  Task ExecuteCommand(LockerInitializationAction lockerAction);

  Task ExecuteCommand(LaunchArguments launchArguments);

  Task UpdateMfaStatus();

  Task HandleErrorState(LaunchArguments launchArguments);
}
