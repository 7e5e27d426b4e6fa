/*
 * Password traits; the set-up view model's initial strength result uses TooShort.
 */
namespace EvriLix.UI;

public enum PasswordTrait
{
    None,
    TooShort,
    DigitsOnly
}
