/*
 * String keys under which user values are saved and read back. Changing a key's text means values
 * already saved under the old text are no longer read.
 */
namespace EvriLix.Data.Defaults
{
    public static class StorageValueKeys
    {
        public const string IS_ONBOARDING_PASSED_STORAGE_KEY = "is_onboarding_passed";
        public const string SHARE_STATS_STORAGE_KEY = "share_stats";
        public const string VIEW_MODE_STORAGE_KEY = "view_mode";
        public const string USER_CLOUD_KEYS = "cloud_keys";
        /// <summary>
        /// A separate key, so values saved under the first and second cloud key formats are kept
        /// apart.
        /// </summary>
        public const string USER_CLOUD_KEYS_V2 = "cloud_keys_v2";
        public const string INDEX_KEYS = "index_keys";
        public const string IS_FILE_ADDED_STORAGE_KEY = "is_file_added";
        /// <summary>
        /// Each count key here has a like-named default of zero in UserSettingsConstants.
        /// </summary>
        public const string LAUNCHED_COUNT_STORAGE_KEY = "launched_count";
        public const string NPS_CLOSED_COUNT_STORAGE_KEY = "closed_nps_count";
        public const string NEXT_NPS_TIME_STORAGE_KEY = "next_nps_timestamp";
        public const string FEEDBACK_CLOSED_COUNT_STORAGE_KEY = "feedback_closed_count";
        public const string NEXT_FEEDBACK_TIME_STORAGE_KEY = "next_feedback_timestamp";
        public const string LAST_FEEDBACK_TIME_STORAGE_KEY = "last_feedback_timestamp";
        public const string SHARE_A_COPY_TERMS_AGREEMENT = "agree_share_copy_terms_of_service_b2c";
    }
}
