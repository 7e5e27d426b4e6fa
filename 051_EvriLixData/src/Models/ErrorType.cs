/*
 * Lists error kinds from None through Warning and Error to PopOver, numbered zero to three.
 */
namespace EvriLix.Data.Models
{
    public enum ErrorType
    {
        None = 0,
        Warning = 1,
        Error = 2,
        PopOver = 3
    }
}
