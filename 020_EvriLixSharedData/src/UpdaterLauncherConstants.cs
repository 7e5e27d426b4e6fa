/*
 * A single command-line argument constant, grouped under the updater launcher's name.
 */
namespace EvriLix.Shared.Data;

public static class UpdaterLauncherConstants
{
  public const string START_ARGUMENT = "--start";
}
