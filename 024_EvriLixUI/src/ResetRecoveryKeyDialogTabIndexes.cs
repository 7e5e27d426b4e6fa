/*
 * Zero-based tab positions for the reset recovery key dialog's three steps.
 */
namespace EvriLix.UI;

internal static class ResetRecoveryKeyDialogTabIndexes
{
    public const int MasterKeyInput = 0;
    public const int NewRecoveryKey = 1;
    public const int Success = 2;
}
