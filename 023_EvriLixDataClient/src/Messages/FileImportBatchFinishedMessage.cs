/*
 * Carries a settable array of imported file names, null unless assigned.
 */
namespace EvriLix.Data.Client.Messages
{
    public class FileImportBatchFinishedMessage
    {
        public string[] ImportedFileNames { get; set; }
    }
}
