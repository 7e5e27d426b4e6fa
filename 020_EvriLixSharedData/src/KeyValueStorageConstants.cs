/*
 * Key names for key-value storage; changing a string changes which stored entry is read.
 */
namespace EvriLix.Shared.Data
{
    public static class KeyValueStorageConstants
    {
        public const string NPS_TOAST_KEY = "nps_win_toast_timestamp";
        public const string NPS_SUBMISSION_KEY = "nps_win_submit_timestamp";
        public const string KV_USER_CLOUD_KEYS = "cloud_keys";
    }
}
