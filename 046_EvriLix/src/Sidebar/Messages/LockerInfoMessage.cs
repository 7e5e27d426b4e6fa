/*
 * Carries a locker's size in bytes, name, path and cloud flag; LockerInfoViewModel uses them to
 * fill its panel and shows no size when the size is 0.
 */
namespace EvriLix.Sidebar.Messages
{
    public class LockerInfoMessage
    {
        public long LockerSizeBytes { get; set; }
        public string LockerName { get; set; }
        public string Path { get; set; }
        public bool IsCloudLocker { get; set; }

        public LockerInfoMessage(long lockerSizeBytes, string lockerName, string path, bool isCloudLocker)
        {
            LockerSizeBytes = lockerSizeBytes;
            LockerName = lockerName;
            Path = path;
            IsCloudLocker = isCloudLocker;
        }
    }
}
