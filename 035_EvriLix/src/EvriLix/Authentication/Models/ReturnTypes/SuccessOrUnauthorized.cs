/*
 * Two-way result of loading a user, success or unauthorized, with a factory for each case and a
 * flag that is true only for success.
 */
using OneOf;
using OneOf.Types;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Models.ReturnTypes;

internal class SuccessOrUnauthorized: OneOfBase<Success, Unauthorized>
{
    public SuccessOrUnauthorized(OneOf<Success, Unauthorized> input)
        : base(input)
    {
    }
    
    public static SuccessOrUnauthorized GetSuccess() => new (new Success());
    
    public static SuccessOrUnauthorized GetUnauthorized() => new (new Unauthorized());
    
    public bool IsAuthorized => IsT0;
}
