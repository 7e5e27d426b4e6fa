/*
 * Outcomes of a validation step; Unexpected is the default zero value.
 */
namespace EvriLix.Application
{
    public enum ValidateResult
    {
        Unexpected,
        Valid,
        KnownFolder,
        InvalidPath,
        CreateLockerWizard,
        CheckToken,
        MfaStatusChange
    }
}
