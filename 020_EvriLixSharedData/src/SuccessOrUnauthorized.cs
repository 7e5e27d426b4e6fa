/*
 * Two-way result: T0 is Success and T1 is Unauthorized. The constructor is protected, so the
 * implicit conversions let code return either value directly wherever this type is expected.
 * IsSuccess reads T0.
 */
using OneOf;
using OneOf.Types;

namespace EvriLix.Shared.Data;

public class SuccessOrUnauthorized : OneOfBase<Success, Unauthorized>
{
    protected SuccessOrUnauthorized(OneOf<Success, Unauthorized> input)
        : base(input) { }

    public bool IsSuccess => IsT0;

    public static implicit operator SuccessOrUnauthorized(Success x)
    {
        return new SuccessOrUnauthorized(x);
    }

    public static implicit operator SuccessOrUnauthorized(Unauthorized x)
    {
        return new SuccessOrUnauthorized(x);
    }
}
