/*
 * Message carrying one conversion flag; ConvertToCloud has a public setter, so it stays mutable
 * after construction.
 */
namespace EvriLix.Shell.Messages
{
    public class StartLockerConversionMessage
    {
        public bool ConvertToCloud { get; set; }

        public StartLockerConversionMessage(bool convertToCloud)
        {
            ConvertToCloud = convertToCloud;
        }
    }
}
