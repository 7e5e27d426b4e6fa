/*
 * Three-way result of loading a key pair: success with an identity, unauthorized, or success with
 * no identity. Factory methods build each case, and two flags read it.
 */
using EvriLix.Shared.Data;
using OneOf;

namespace EvriLix.Authentication.Models.ReturnTypes;

internal class KeyPairLoadResult: OneOfBase<SuccessWithIdentity, Unauthorized, SuccessWithNoIdentity>
{
    public static KeyPairLoadResult GetSuccess() => new (new SuccessWithIdentity());
    public static KeyPairLoadResult GetUnauthorized() => new (new Unauthorized());
    public static KeyPairLoadResult GetNoIdentity() => new (new SuccessWithNoIdentity());
    
    protected KeyPairLoadResult(OneOf<SuccessWithIdentity, Unauthorized, SuccessWithNoIdentity> input)
        : base(input)
    {
    }
    
    /// <summary>
    /// True for both success cases, including the one with no identity.
    /// </summary>
    public bool IsAuthorized => !IsT1;
    
    public bool EmptyIdentity => IsT2;
}
