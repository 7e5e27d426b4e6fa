/*
 * Tab positions of the reset recovery key dialog, in step order from zero.
 */
namespace EvriLix.UI.Dialogs.ViewModels;

internal static class ResetRecoveryKeyDialogTabIndexes
{
    public const int MasterKeyInput = 0;
    public const int NewRecoveryKey = 1;
    public const int Success = 2;
}
