/*
 * A two-case result, success or unauthorized. Implicit conversions let a method return a Success
 * or an Unauthorized value directly, and IsSuccess tests the first case.
 */
using OneOf;
using OneOf.Types;

namespace EvriLix.Shared.Data.Models.Authentication;

public class SuccessOrUnauthorized : OneOfBase<Success, Unauthorized>
{
    protected SuccessOrUnauthorized(OneOf<Success, Unauthorized> input)
        : base(input) { }

    public bool IsSuccess
    {
        get => IsT0;
    }

    public static implicit operator SuccessOrUnauthorized(Success x) => new SuccessOrUnauthorized(x);

    public static implicit operator SuccessOrUnauthorized(Unauthorized x) =>
        new SuccessOrUnauthorized(x);
}
