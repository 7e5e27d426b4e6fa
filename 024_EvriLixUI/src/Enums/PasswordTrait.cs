/*
 * Password characteristics worth flagging, with None as the default value.
 */
namespace EvriLix.UI.Enums;

public enum PasswordTrait
{
    None,
    TooShort,
    DigitsOnly
}
