// Stand-in for moosedalneriocsharpPINVOKE, the P/Invoke layer of the native Moose analytics library (moosedalnerio.dll,
// moosedalneriocsharp.dll), which is not here; 016's moosedalneriocsharp calls it. It keeps what the library answers:
// whether it is initialised (0 Success, 2 NotInitiated, 3 AlreadyInitiated, the codes that 016's AnalyticsAppResult reads)
// and the context values set, which dalnerio_fetch_context returns as JSON. Events are taken and dropped: nothing is sent.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;

public static class moosedalneriocsharpPINVOKE {
  private const uint SUCCESS = 0;
  private const uint NOT_INITIATED = 2;
  private const uint ALREADY_INITIATED = 3;

  private static readonly ConcurrentDictionary<string, object> Context = new();
  private static readonly object Lock = new();
  private static bool _initiated;

  private static uint Init() {
    lock (Lock) {
      if (_initiated) {
        return ALREADY_INITIATED;
      }
      _initiated = true;
      return SUCCESS;
    }
  }

  private static uint Deinit() {
    lock (Lock) {
      if (!_initiated) {
        return NOT_INITIATED;
      }
      _initiated = false;
      Context.Clear();
      return SUCCESS;
    }
  }

  /// <summary>The context field is the setter's name after dalnerio_set_context_.</summary>
  private static uint Set(object val, [CallerMemberName] string name = "") {
    if (!_initiated) {
      return NOT_INITIATED;
    }
    Context[name.Substring("dalnerio_set_context_".Length)] = val;
    return SUCCESS;
  }

  private static uint Unset([CallerMemberName] string name = "") {
    if (!_initiated) {
      return NOT_INITIATED;
    }
    Context.TryRemove(name.Substring("dalnerio_unset_context_".Length), out _);
    return SUCCESS;
  }

  private static uint Send() => _initiated ? SUCCESS : NOT_INITIATED;

  public static uint moose_dalnerio_init_with_sender(string domain_endpoint, bool send_to_stdout, string event_path, string app_name, string app_version, string exp_moose_ver, bool prod) => Init();
  public static uint moose_dalnerio_init(string event_path, string app_name, string app_version, string exp_moose_ver, bool prod) => Init();
  public static uint moose_dalnerio_deinit() => Deinit();
  public static string dalnerio_fetch_context() => JsonSerializer.Serialize(Context);
  public static uint dalnerio_set_context_application_arch(string val) => Set(val);
  public static uint dalnerio_unset_context_application_arch() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_accountMigrationDone_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_accountMigrationDone_meta() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_accountMigrationDone_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_accountMigrationDone_value() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageQuota_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageQuota_meta() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageQuota_value(long val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageQuota_value() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageUsed_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageUsed_meta() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageUsed_value(long val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageUsed_value() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_isB2bAccount_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_isB2bAccount_meta() => Unset();
  public static uint dalnerio_set_context_application_config_currentState_isB2bAccount_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_currentState_isB2bAccount_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_value(int val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_autoLockEnabled_meta(int val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_autoLockEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_value(int val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_mfaEnabled_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_mfaEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_mfaEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_mfaEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_value(bool val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_value() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_uiLanguage_meta(string val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_uiLanguage_meta() => Unset();
  public static uint dalnerio_set_context_application_config_userPreferences_uiLanguage_value(int val) => Set(val);
  public static uint dalnerio_unset_context_application_config_userPreferences_uiLanguage_value() => Unset();
  public static uint dalnerio_set_context_application_name(string val) => Set(val);
  public static uint dalnerio_unset_context_application_name() => Unset();
  public static uint dalnerio_set_context_application_platform(string val) => Set(val);
  public static uint dalnerio_unset_context_application_platform() => Unset();
  public static uint dalnerio_set_context_application_version(string val) => Set(val);
  public static uint dalnerio_unset_context_application_version() => Unset();
  public static uint dalnerio_set_context_device_brand(string val) => Set(val);
  public static uint dalnerio_unset_context_device_brand() => Unset();
  public static uint dalnerio_set_context_device_fp(string val) => Set(val);
  public static uint dalnerio_unset_context_device_fp() => Unset();
  public static uint dalnerio_set_context_device_location_city(string val) => Set(val);
  public static uint dalnerio_unset_context_device_location_city() => Unset();
  public static uint dalnerio_set_context_device_location_country(string val) => Set(val);
  public static uint dalnerio_unset_context_device_location_country() => Unset();
  public static uint dalnerio_set_context_device_location_region(string val) => Set(val);
  public static uint dalnerio_unset_context_device_location_region() => Unset();
  public static uint dalnerio_set_context_device_model(string val) => Set(val);
  public static uint dalnerio_unset_context_device_model() => Unset();
  public static uint dalnerio_set_context_device_os(string val) => Set(val);
  public static uint dalnerio_unset_context_device_os() => Unset();
  public static uint dalnerio_set_context_device_resolution(string val) => Set(val);
  public static uint dalnerio_unset_context_device_resolution() => Unset();
  public static uint dalnerio_set_context_device_timeZone(string val) => Set(val);
  public static uint dalnerio_unset_context_device_timeZone() => Unset();
  public static uint dalnerio_set_context_device_type(int val) => Set(val);
  public static uint dalnerio_unset_context_device_type() => Unset();
  public static uint dalnerio_set_context_user_fp(string val) => Set(val);
  public static uint dalnerio_unset_context_user_fp() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_activationDate(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_activationDate() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_frequencyInterval(int val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_frequencyInterval() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_frequencyUnit(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_frequencyUnit() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_isActive(bool val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_isActive() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_isNewCustomer(bool val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_isNewCustomer() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_merchantId(int val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_merchantId() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_paymentAmount(float val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_paymentAmount() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_paymentCurrency(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_paymentCurrency() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_paymentProvider(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_paymentProvider() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_paymentStatus(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_paymentStatus() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_planId(int val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_planId() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_planType(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_planType() => Unset();
  public static uint dalnerio_set_context_user_subscription_currentState_subscriptionStatus(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_currentState_subscriptionStatus() => Unset();
  public static uint dalnerio_set_context_user_subscription_history(string val) => Set(val);
  public static uint dalnerio_unset_context_user_subscription_history() => Unset();
  public static uint dalnerio_send_serviceQuality_authorization_register(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_authorization_login(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_authorization_masterpassCreate(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_authorization_masterpassRecover(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_authorization_logout(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_authorization_masterpassUnlock(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_authorization_cloudKeyGen(int eventDuration, int eventStatus, int eventTrigger) => Send();
  public static uint dalnerio_send_serviceQuality_contentManagement_add(int eventDuration, int eventStatus, int eventTrigger, int fileCount, long fileSize, int fileType, bool isFile, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_contentManagement_delete(int eventDuration, int eventStatus, int eventTrigger, int fileCount, long fileSize, int fileType, bool isFile, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_contentManagement_open(int eventDuration, int eventStatus, int eventTrigger, int fileCount, long fileSize, int fileType, bool isFile, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_contentManagement_move(int eventDuration, int eventStatus, int eventTrigger, int fileCount, long fileSize, int fileType, bool isFile, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_contentManagement_rename(int eventDuration, int eventStatus, int eventTrigger, int fileCount, long fileSize, int fileType, bool isFile, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_contentManagement_exportDecrypted(int eventDuration, int eventStatus, int eventTrigger, int fileCount, long fileSize, int fileType, bool isFile, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_delete(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_create(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_shareWithExistingUser(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_shareWithNewUser(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_open(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_convertToCloud(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_convertToLocal(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_lockerManagement_rename(int containerConfigVersion, int eventDuration, int eventStatus, int eventTrigger, bool isOwned, bool isShared, string lockerId, int syncType) => Send();
  public static uint dalnerio_send_serviceQuality_cloudSync_syncUpstream(int eventDuration, int eventStatus, int eventTrigger, string lockerId, int numberOfFilesFailed, int syncTrigger, int syncType, int totalNumberOfFilesInBatch) => Send();
  public static uint dalnerio_send_serviceQuality_cloudSync_syncDownstream(int eventDuration, int eventStatus, int eventTrigger, string lockerId, int numberOfFilesFailed, int syncTrigger, int syncType, int totalNumberOfFilesInBatch) => Send();
  public static uint dalnerio_send_userInterface_uiItems_click(string formReference, string itemName, int itemType, string itemValue) => Send();
  public static uint dalnerio_send_userInterface_uiItems_hover(string formReference, string itemName, int itemType, string itemValue) => Send();
  public static uint dalnerio_send_userInterface_uiItems_show(string formReference, string itemName, int itemType, string itemValue) => Send();
  public static uint dalnerio_send_userInterface_notifications_show(int itemCategory, string itemName, string itemValue) => Send();
  public static uint dalnerio_send_userInterface_notifications_open(int itemCategory, string itemName, string itemValue) => Send();
  public static uint dalnerio_send_userInterface_notifications_close(int itemCategory, string itemName, string itemValue) => Send();
  public static uint dalnerio_send_developer_logging_log(int arbitraryIntegerValue, int logLevel, string message) => Send();
  public static uint dalnerio_send_developer_exceptionHandling_catchException(int arbitraryIntegerValue, int code, string developerNote, string message, string name) => Send();
}
