/// <summary>
/// Static facade over moosedalneriocsharpPINVOKE. Every method forwards its arguments once, in
/// the order received, and returns the native uint status unchanged. Nothing here checks that
/// status, retries or throws on it, so a caller that ignores the return value cannot tell whether a
/// call was accepted.
/// </summary>
public class moosedalneriocsharp {
  /// <summary>
  /// This variant adds domain_endpoint and send_to_stdout ahead of the five arguments it shares
  /// with moose_dalnerio_init. Those five keep the same order in both, so switching between the
  /// two overloads only prepends arguments.
  /// </summary>
  public static uint moose_dalnerio_init_with_sender(string domain_endpoint, bool send_to_stdout, string event_path, string app_name, string app_version, string exp_moose_ver, bool prod) {
    return moosedalneriocsharpPINVOKE.moose_dalnerio_init_with_sender(domain_endpoint, send_to_stdout, event_path, app_name, app_version, exp_moose_ver, prod);
  }

  /// <summary>
  /// The shorter init overload sends no endpoint and no stdout flag. The class keeps no static
  /// state, so nothing here stops a caller from calling both init overloads, or one of them twice.
  /// Whether native code accepts a repeat shows only in the returned uint.
  /// </summary>
  public static uint moose_dalnerio_init(string event_path, string app_name, string app_version, string exp_moose_ver, bool prod) {
    return moosedalneriocsharpPINVOKE.moose_dalnerio_init(event_path, app_name, app_version, exp_moose_ver, prod);
  }

  /// <summary>
  /// deinit takes no arguments and is forwarded without any check. This class never records whether
  /// an init call succeeded, so deinit can be called before init, or twice in a row. How native
  /// code treats either case is visible only in the status value.
  /// </summary>
  public static uint moose_dalnerio_deinit() {
    return moosedalneriocsharpPINVOKE.moose_dalnerio_deinit();
  }

  /// <summary>
  /// Unlike the other methods here, this one returns a string instead of a uint status. Whatever
  /// the native call yields is handed back as is, with no parsing, trimming or null check in this
  /// layer. A caller reading fields out of it must cope with any shape the native side returns.
  /// </summary>
  public static string dalnerio_fetch_context() {
    return moosedalneriocsharpPINVOKE.dalnerio_fetch_context();
  }

  /// <summary>
  /// Each context field gets a setter that takes the value and an unsetter that takes none, and
  /// both carry the same field path in their names. Adding a field here means writing both methods,
  /// each calling a PINVOKE member of the same name, or the code will not compile.
  /// </summary>
  public static uint dalnerio_set_context_application_arch(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_arch(val);
  }

  /// <summary>
  /// Unset passes no value at all. Clearing a field is therefore a different call from setting it
  /// to an empty string. This wrapper treats the two as unrelated operations, so callers must pick
  /// the one they mean.
  /// </summary>
  public static uint dalnerio_unset_context_application_arch() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_arch();
  }

  /// <summary>
  /// Fields under config are split into _meta and _value halves. Here the meta half takes a string,
  /// while the value half takes the field's own type, a bool for this flag. Each half has its own
  /// setter and unsetter, so updating both means two calls, each with its own status to check.
  /// </summary>
  public static uint dalnerio_set_context_application_config_currentState_accountMigrationDone_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_accountMigrationDone_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_accountMigrationDone_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_accountMigrationDone_meta();
  }

  /// <summary>
  /// The bool is forwarded exactly as received, with no conversion in this layer. Its meta
  /// counterpart is a separate call and is not touched by this one.
  /// </summary>
  public static uint dalnerio_set_context_application_config_currentState_accountMigrationDone_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_accountMigrationDone_value(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_accountMigrationDone_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_accountMigrationDone_value();
  }

  /// <summary>
  /// This meta string for the storage quota is independent of the long value set just below.
  /// Passing one does not set or clear the other.
  /// </summary>
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageQuota_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_cloudStorageQuota_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageQuota_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_cloudStorageQuota_meta();
  }

  /// <summary>
  /// The value is a long, so amounts above int's limit of 2,147,483,647 still fit. For example,
  /// 5,000,000,000 passes through whole. An int parameter could not take that value without
  /// overflow or a compile error.
  /// </summary>
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageQuota_value(long val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_cloudStorageQuota_value(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageQuota_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_cloudStorageQuota_value();
  }

  public static uint dalnerio_set_context_application_config_currentState_cloudStorageUsed_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_cloudStorageUsed_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageUsed_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_cloudStorageUsed_meta();
  }

  /// <summary>
  /// This is also a long, but nothing here relates it to the quota value. A used amount larger than
  /// the quota, or a negative number, is forwarded without complaint.
  /// </summary>
  public static uint dalnerio_set_context_application_config_currentState_cloudStorageUsed_value(long val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_cloudStorageUsed_value(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_cloudStorageUsed_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_cloudStorageUsed_value();
  }

  public static uint dalnerio_set_context_application_config_currentState_isB2bAccount_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_isB2bAccount_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_isB2bAccount_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_isB2bAccount_meta();
  }

  /// <summary>
  /// This flag is forwarded as a plain bool. No other context field is derived from it or changed
  /// by it in this layer.
  /// </summary>
  public static uint dalnerio_set_context_application_config_currentState_isB2bAccount_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_currentState_isB2bAccount_value(val);
  }

  public static uint dalnerio_unset_context_application_config_currentState_isB2bAccount_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_currentState_isB2bAccount_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_meta();
  }

  /// <summary>
  /// Because the parameter is an enum, any value cast into that type crosses, even one matching no
  /// declared member. For example, (DalnerioAddingDocumentsPreference)42 sends 42, since no
  /// Enum.IsDefined check happens here.
  /// </summary>
  public static uint dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_value(DalnerioAddingDocumentsPreference val) {
    // The enum crosses to native code as its underlying int, so the number sent is the member's
    // numeric value, not its name. Renumbering or reordering members of
    // DalnerioAddingDocumentsPreference changes what gets recorded, and no compile error flags
    // it.
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_addingDocumentsPreference_value((int)val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_addingDocumentsPreference_value();
  }

  /// <summary>
  /// This meta setter takes an int, where its neighbouring meta setters take a string, and forwards
  /// it unchanged. Code that builds meta values generically for all fields must special-case this
  /// one to pass an int.
  /// </summary>
  public static uint dalnerio_set_context_application_config_userPreferences_autoLockEnabled_meta(int val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_autoLockEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_meta();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_autoLockEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_autoLockEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_autoLockEnabled_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_meta();
  }

  /// <summary>
  /// Sends the int behind DalnerioConvertedLockerLocation, so member values must stay aligned
  /// with native code.
  /// </summary>
  public static uint dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_value(DalnerioConvertedLockerLocation val) {
    // The explicit cast accepts any value of the enum type, declared or not. An out-of-range value
    // made by a cast elsewhere reaches native code without being caught here.
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_convertedLockerLocation_value((int)val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_convertedLockerLocation_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_meta();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_doubleClickDownloadEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_doubleClickDownloadEnabled_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_meta();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_inAppNotificationsEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_inAppNotificationsEnabled_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_meta();
  }

  /// <summary>
  /// Each preference flag is a pair of independent calls, meta and value, each with its own
  /// unsetter. Setting the value leaves whatever meta call was made earlier as the caller left it,
  /// as far as this wrapper is concerned.
  /// </summary>
  public static uint dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_launchMinimizedEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_launchMinimizedEnabled_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_meta();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_launchOnStartupEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_launchOnStartupEnabled_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_mfaEnabled_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_mfaEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_mfaEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_mfaEnabled_meta();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_mfaEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_mfaEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_mfaEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_mfaEnabled_value();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_meta();
  }

  public static uint dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_value(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_pushNotificationsEnabled_value(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_pushNotificationsEnabled_value();
  }

  /// <summary>
  /// The language meta is a free string, while the language value below is the DalnerioUiLanguage
  /// enum. Nothing in this layer checks that the two describe the same language.
  /// </summary>
  public static uint dalnerio_set_context_application_config_userPreferences_uiLanguage_meta(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_uiLanguage_meta(val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_uiLanguage_meta() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_uiLanguage_meta();
  }

  /// <summary>
  /// The UI language goes across as the int behind DalnerioUiLanguage, so adding or reordering
  /// members shifts the numbers sent.
  /// </summary>
  public static uint dalnerio_set_context_application_config_userPreferences_uiLanguage_value(DalnerioUiLanguage val) {
    // As with the other enum setters, a value cast from an int outside the declared members still
    // crosses unchanged.
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_config_userPreferences_uiLanguage_value((int)val);
  }

  public static uint dalnerio_unset_context_application_config_userPreferences_uiLanguage_value() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_config_userPreferences_uiLanguage_value();
  }

  /// <summary>
  /// This name is set separately from app_name passed to either init overload. The wrapper does
  /// nothing to keep the two in agreement, so a name that differs from the one given at init is not
  /// rejected by this layer.
  /// </summary>
  public static uint dalnerio_set_context_application_name(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_name(val);
  }

  public static uint dalnerio_unset_context_application_name() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_name();
  }

  public static uint dalnerio_set_context_application_platform(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_platform(val);
  }

  public static uint dalnerio_unset_context_application_platform() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_platform();
  }

  /// <summary>
  /// The version is independent of app_version given to init, in the same way as the name above. A
  /// caller that changes one should decide whether to change the other as well.
  /// </summary>
  public static uint dalnerio_set_context_application_version(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_application_version(val);
  }

  public static uint dalnerio_unset_context_application_version() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_application_version();
  }

  public static uint dalnerio_set_context_device_brand(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_brand(val);
  }

  public static uint dalnerio_unset_context_device_brand() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_brand();
  }

  /// <summary>
  /// The string is passed across unchanged. This layer does not compute, hash or check it, so
  /// native code receives exactly what the caller supplies.
  /// </summary>
  public static uint dalnerio_set_context_device_fp(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_fp(val);
  }

  public static uint dalnerio_unset_context_device_fp() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_fp();
  }

  /// <summary>
  /// The city, country and region setters are separate calls with no link between them. Setting a
  /// city without a country, or clearing the country while the city stays set, is allowed here.
  /// </summary>
  public static uint dalnerio_set_context_device_location_city(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_location_city(val);
  }

  public static uint dalnerio_unset_context_device_location_city() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_location_city();
  }

  public static uint dalnerio_set_context_device_location_country(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_location_country(val);
  }

  public static uint dalnerio_unset_context_device_location_country() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_location_country();
  }

  public static uint dalnerio_set_context_device_location_region(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_location_region(val);
  }

  public static uint dalnerio_unset_context_device_location_region() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_location_region();
  }

  public static uint dalnerio_set_context_device_model(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_model(val);
  }

  public static uint dalnerio_unset_context_device_model() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_model();
  }

  public static uint dalnerio_set_context_device_os(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_os(val);
  }

  public static uint dalnerio_unset_context_device_os() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_os();
  }

  /// <summary>
  /// The resolution is a caller-formatted string. No width or height is parsed here, so any text,
  /// such as "1920x1080" or an empty string, is forwarded as given.
  /// </summary>
  public static uint dalnerio_set_context_device_resolution(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_resolution(val);
  }

  public static uint dalnerio_unset_context_device_resolution() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_resolution();
  }

  /// <summary>
  /// The time zone is a plain string with no format check. An identifier, an offset text or
  /// anything else passes through unchanged.
  /// </summary>
  public static uint dalnerio_set_context_device_timeZone(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_timeZone(val);
  }

  public static uint dalnerio_unset_context_device_timeZone() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_timeZone();
  }

  /// <summary>
  /// The device type crosses as the int behind DalnerioDeviceType. Reordering or renumbering that
  /// enum's members changes the number sent without any compile error.
  /// </summary>
  public static uint dalnerio_set_context_device_type(DalnerioDeviceType val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_device_type((int)val);
  }

  public static uint dalnerio_unset_context_device_type() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_device_type();
  }

  /// <summary>
  /// The user value is set through its own pair of calls and is independent of the device value.
  /// Setting one does not set or clear the other here.
  /// </summary>
  public static uint dalnerio_set_context_user_fp(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_fp(val);
  }

  public static uint dalnerio_unset_context_user_fp() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_fp();
  }

  /// <summary>
  /// The activation date is a string, not a DateTime. The caller picks the format, and text that
  /// does not parse as a date is not caught before crossing.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_activationDate(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_activationDate(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_activationDate() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_activationDate();
  }

  /// <summary>
  /// The interval is an int, and the unit goes through its own string setter below. For example, 1
  /// with "month" takes two calls in either order, each with its own status, and nothing here
  /// checks that the pair makes sense.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_frequencyInterval(int val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_frequencyInterval(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_frequencyInterval() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_frequencyInterval();
  }

  public static uint dalnerio_set_context_user_subscription_currentState_frequencyUnit(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_frequencyUnit(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_frequencyUnit() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_frequencyUnit();
  }

  /// <summary>
  /// The active flag is a bare bool, independent of the subscriptionStatus string. Both can be set
  /// to values that disagree without this layer noticing.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_isActive(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_isActive(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_isActive() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_isActive();
  }

  public static uint dalnerio_set_context_user_subscription_currentState_isNewCustomer(bool val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_isNewCustomer(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_isNewCustomer() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_isNewCustomer();
  }

  /// <summary>
  /// The merchant id is an int forwarded without a range check, so zero or a negative number
  /// reaches native code as given.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_merchantId(int val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_merchantId(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_merchantId() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_merchantId();
  }

  /// <summary>
  /// The amount is a float, which holds about seven significant digits. For example, 1234567.89
  /// becomes 1234567.875 when stored, because float values between 1,048,576 and 2,097,152 are
  /// spaced 0.125 apart. Larger amounts therefore lose cents before they cross.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_paymentAmount(float val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_paymentAmount(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_paymentAmount() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_paymentAmount();
  }

  /// <summary>
  /// The currency is a free string with no code-list check. Any text, including an empty string, is
  /// forwarded.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_paymentCurrency(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_paymentCurrency(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_paymentCurrency() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_paymentCurrency();
  }

  public static uint dalnerio_set_context_user_subscription_currentState_paymentProvider(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_paymentProvider(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_paymentProvider() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_paymentProvider();
  }

  public static uint dalnerio_set_context_user_subscription_currentState_paymentStatus(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_paymentStatus(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_paymentStatus() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_paymentStatus();
  }

  /// <summary>
  /// The plan id is an int with no range check, and it is unrelated to the planType string set
  /// below.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_currentState_planId(int val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_planId(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_planId() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_planId();
  }

  public static uint dalnerio_set_context_user_subscription_currentState_planType(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_planType(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_planType() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_planType();
  }

  public static uint dalnerio_set_context_user_subscription_currentState_subscriptionStatus(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_currentState_subscriptionStatus(val);
  }

  public static uint dalnerio_unset_context_user_subscription_currentState_subscriptionStatus() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_currentState_subscriptionStatus();
  }

  /// <summary>
  /// The history is one string, so any list of past states must already be serialized by the
  /// caller. Its format is not checked here.
  /// </summary>
  public static uint dalnerio_set_context_user_subscription_history(string val) {
    return moosedalneriocsharpPINVOKE.dalnerio_set_context_user_subscription_history(val);
  }

  public static uint dalnerio_unset_context_user_subscription_history() {
    return moosedalneriocsharpPINVOKE.dalnerio_unset_context_user_subscription_history();
  }

  /// <summary>
  /// Every serviceQuality send for authorization and content starts with the same three values:
  /// eventDuration, then status and trigger, with both enums cast to int. A negative or zero
  /// duration is forwarded without a check.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_authorization_register(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_register(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  /// <summary>
  /// Login shares the register signature exactly. Which event is recorded depends only on the
  /// method called, not on any argument.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_authorization_login(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_login(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  public static uint dalnerio_send_serviceQuality_authorization_masterpassCreate(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_masterpassCreate(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  public static uint dalnerio_send_serviceQuality_authorization_masterpassRecover(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_masterpassRecover(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  public static uint dalnerio_send_serviceQuality_authorization_logout(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_logout(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  /// <summary>
  /// The seven authorization sends differ only in the native entry point they call. A change to
  /// their shared parameter list must be repeated in each of them.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_authorization_masterpassUnlock(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_masterpassUnlock(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  public static uint dalnerio_send_serviceQuality_authorization_cloudKeyGen(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_authorization_cloudKeyGen(eventDuration, (int)eventStatus, (int)eventTrigger);
  }

  /// <summary>
  /// The three bools isFile, isOwned and isShared sit next to each other, so swapping two of them
  /// compiles and sends the wrong flags. fileCount is an int and fileSize a long. For example, a
  /// count of 3 with a size of 0 is forwarded, since no link between the two is checked. fileType
  /// and syncType have different enum types, so the compiler rejects a swap of those two.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_contentManagement_add(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, long fileSize, DalnerioFileType fileType, bool isFile, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_contentManagement_add(eventDuration, (int)eventStatus, (int)eventTrigger, fileCount, fileSize, (int)fileType, isFile, isOwned, isShared, lockerId, (int)syncType);
  }

  /// <summary>
  /// All six contentManagement sends share this eleven-argument signature and differ only in the
  /// native entry point they call. A change to the parameter list must be repeated in every one.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_contentManagement_delete(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, long fileSize, DalnerioFileType fileType, bool isFile, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_contentManagement_delete(eventDuration, (int)eventStatus, (int)eventTrigger, fileCount, fileSize, (int)fileType, isFile, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_contentManagement_open(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, long fileSize, DalnerioFileType fileType, bool isFile, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_contentManagement_open(eventDuration, (int)eventStatus, (int)eventTrigger, fileCount, fileSize, (int)fileType, isFile, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_contentManagement_move(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, long fileSize, DalnerioFileType fileType, bool isFile, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_contentManagement_move(eventDuration, (int)eventStatus, (int)eventTrigger, fileCount, fileSize, (int)fileType, isFile, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_contentManagement_rename(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, long fileSize, DalnerioFileType fileType, bool isFile, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_contentManagement_rename(eventDuration, (int)eventStatus, (int)eventTrigger, fileCount, fileSize, (int)fileType, isFile, isOwned, isShared, lockerId, (int)syncType);
  }

  /// <summary>
  /// The export event takes the same arguments as the other content sends. Nothing here restricts
  /// which fileType or syncType may go with it.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_contentManagement_exportDecrypted(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, long fileSize, DalnerioFileType fileType, bool isFile, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_contentManagement_exportDecrypted(eventDuration, (int)eventStatus, (int)eventTrigger, fileCount, fileSize, (int)fileType, isFile, isOwned, isShared, lockerId, (int)syncType);
  }

  /// <summary>
  /// containerConfigVersion and eventDuration are both ints and sit side by side at the front.
  /// Passing them in the wrong order compiles and silently sends swapped values.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_lockerManagement_delete(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_delete(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_lockerManagement_create(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_create(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  /// <summary>
  /// Sharing with an existing user and sharing with a new user take identical parameters. The
  /// distinction lives only in which method is called.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_lockerManagement_shareWithExistingUser(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_shareWithExistingUser(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_lockerManagement_shareWithNewUser(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_shareWithNewUser(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_lockerManagement_open(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_open(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  /// <summary>
  /// The conversions to cloud and to local have the same signature. The direction is carried only
  /// by the method choice, so a swapped call records the opposite conversion with no compile error.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_lockerManagement_convertToCloud(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_convertToCloud(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_lockerManagement_convertToLocal(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_convertToLocal(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  public static uint dalnerio_send_serviceQuality_lockerManagement_rename(int containerConfigVersion, int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, bool isOwned, bool isShared, string lockerId, DalnerioSyncType syncType) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_lockerManagement_rename(containerConfigVersion, eventDuration, (int)eventStatus, (int)eventTrigger, isOwned, isShared, lockerId, (int)syncType);
  }

  /// <summary>
  /// numberOfFilesFailed and totalNumberOfFilesInBatch are both ints, and nothing checks that the
  /// failed count stays within the total. For example, 5 failed out of a batch of 3 is forwarded as
  /// is. syncTrigger and syncType are different enum types, so a swap of those two will not
  /// compile.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_cloudSync_syncUpstream(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, string lockerId, int numberOfFilesFailed, DalnerioSyncTrigger syncTrigger, DalnerioSyncType syncType, int totalNumberOfFilesInBatch) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_cloudSync_syncUpstream(eventDuration, (int)eventStatus, (int)eventTrigger, lockerId, numberOfFilesFailed, (int)syncTrigger, (int)syncType, totalNumberOfFilesInBatch);
  }

  /// <summary>
  /// The downstream sync has the same argument list as upstream. The direction is chosen only by
  /// the method called.
  /// </summary>
  public static uint dalnerio_send_serviceQuality_cloudSync_syncDownstream(int eventDuration, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, string lockerId, int numberOfFilesFailed, DalnerioSyncTrigger syncTrigger, DalnerioSyncType syncType, int totalNumberOfFilesInBatch) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_serviceQuality_cloudSync_syncDownstream(eventDuration, (int)eventStatus, (int)eventTrigger, lockerId, numberOfFilesFailed, (int)syncTrigger, (int)syncType, totalNumberOfFilesInBatch);
  }

  /// <summary>
  /// formReference, itemName and itemValue are all strings, with itemType in third place between
  /// them. Swapping formReference and itemName compiles. itemValue is text, so any number must be
  /// formatted by the caller.
  /// </summary>
  public static uint dalnerio_send_userInterface_uiItems_click(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_userInterface_uiItems_click(formReference, itemName, (int)itemType, itemValue);
  }

  public static uint dalnerio_send_userInterface_uiItems_hover(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_userInterface_uiItems_hover(formReference, itemName, (int)itemType, itemValue);
  }

  /// <summary>
  /// The click, hover and show sends for UI items share one signature and differ only in their
  /// native entry point.
  /// </summary>
  public static uint dalnerio_send_userInterface_uiItems_show(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_userInterface_uiItems_show(formReference, itemName, (int)itemType, itemValue);
  }

  /// <summary>
  /// Notification sends put the category enum first, while the uiItems sends put their enum third.
  /// Code moving between the two groups must reorder arguments, not just rename the call.
  /// </summary>
  public static uint dalnerio_send_userInterface_notifications_show(DalnerioNotificationCategory itemCategory, string itemName, string itemValue) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_userInterface_notifications_show((int)itemCategory, itemName, itemValue);
  }

  public static uint dalnerio_send_userInterface_notifications_open(DalnerioNotificationCategory itemCategory, string itemName, string itemValue) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_userInterface_notifications_open((int)itemCategory, itemName, itemValue);
  }

  public static uint dalnerio_send_userInterface_notifications_close(DalnerioNotificationCategory itemCategory, string itemName, string itemValue) {
    // Open and close take the same arguments as show. Nothing here requires a show before an open
    // or a close for the same itemName.
    return moosedalneriocsharpPINVOKE.dalnerio_send_userInterface_notifications_close((int)itemCategory, itemName, itemValue);
  }

  /// <summary>
  /// The log level crosses as the int behind DalnerioLogLevel, so its numeric values are part of
  /// the native contract. The message string is passed as given, with no trimming or length limit
  /// in this layer.
  /// </summary>
  public static uint dalnerio_send_developer_logging_log(int arbitraryIntegerValue, DalnerioLogLevel logLevel, string message) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_developer_logging_log(arbitraryIntegerValue, (int)logLevel, message);
  }

  /// <summary>
  /// developerNote, message and name are three adjacent strings, so any reordering compiles and
  /// sends mislabeled text. code and arbitraryIntegerValue are both ints forwarded unchanged, with
  /// arbitraryIntegerValue leading as it does in the logging call.
  /// </summary>
  public static uint dalnerio_send_developer_exceptionHandling_catchException(int arbitraryIntegerValue, int code, string developerNote, string message, string name) {
    return moosedalneriocsharpPINVOKE.dalnerio_send_developer_exceptionHandling_catchException(arbitraryIntegerValue, code, developerNote, message, name);
  }

}
