/*
 * Message naming a file to open after download. IsOpenWith is fixed at construction and defaults
 * to false, while FileName stays settable.
 */
namespace EvriLix.Services.Messages
{
    public class OpenFileAfterDownloadMessage
    {
        public string FileName { get; set; }
        public bool IsOpenWith { get; private set; }
        public OpenFileAfterDownloadMessage(string fileName, bool isOpenWith = false)
        {
            FileName = fileName;
            IsOpenWith = isOpenWith;
        }
    }
}
