/*
 * Exit codes numbered 0 to 3, where Ok is 0, matching the usual process success code.
 */
namespace EvriLix.Shared.Data;

public enum UpdaterLauncherExitCode
{
  Ok,
  NoParams,
  InvalidParams,
  UnknownError
}
