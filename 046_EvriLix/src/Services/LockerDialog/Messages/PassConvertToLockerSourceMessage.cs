/*
 * Carries one source path, which ConvertToLockerAlertViewModel keeps as the path it converts.
 */
namespace EvriLix.Services.LockerDialog.Messages
{
    public class PassConvertToLockerSourceMessage
    {
        public string SourcePath;

        public PassConvertToLockerSourceMessage(string sourcePath)
        {
            SourcePath = sourcePath;
        }
    }
}
