/*
 * Zero-based tab positions for the reset master key dialog's three steps.
 */
namespace EvriLix.UI;

internal static class ResetMasterKeyDialogTabIndexes
{
    public const int RecoveryKeyInput = 0;
    public const int NewMasterKey = 1;
    public const int Success = 2;
}
