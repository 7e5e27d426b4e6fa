/*
 * String keys for update toast actions. The force and background sets both carry an app-shutdown
 * key and a restart-computer key. Only force adds a retry key, and only background adds a
 * restart-app key.
 */
namespace EvriLix.Shared.Data;

public static class ToastActionConstants
{
  public const string FORCE_UPDATE_RESTART_COMPUTER_ACTION = "force_update_restart_pc";
  public const string FORCE_UPDATE_APP_SHUTDOWN_ACTION = "force_update_app_shutdown";
  public const string FORCE_UPDATE_RETRY_ACTION = "force_update_retry";
  public const string BACKGROUND_UPDATE_APP_SHUTDOWN_ACTION = "background_update_app_shutdown";
  public const string BACKGROUND_UPDATE_RESTART_COMPUTER_ACTION = "background_update_restart_pc";
  public const string BACKGROUND_UPDATE_RESTART_APP_ACTION = "background_update_restart_app";
}
