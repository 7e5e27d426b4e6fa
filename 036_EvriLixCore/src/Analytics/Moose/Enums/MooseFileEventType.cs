/*
 * Kinds of Moose file event: opening a file, encrypting content, decrypting content.
 */
namespace EvriLix.Core.Analytics.Moose.Enums
{
    public enum MooseFileEventType
    {
        OpenFile,
        EncryptContent,
        DecryptContent
    }
}
