/*
 * Holds exactly one of three key pair load outcomes: success with an identity key pair,
 * unauthorized, or success with no identity. The constructor is protected, so the static factories
 * are the public way to build one.
 */
using EvriLix.Shared.Data.Models.Keys;
using OneOf;

namespace EvriLix.Shared.Data.Models.Authentication;

public class KeyPairLoadResult : OneOfBase<
    SuccessWithIdentity,
    Unauthorized,
    SuccessWithNoIdentity
>
{
    protected KeyPairLoadResult(
        OneOf<SuccessWithIdentity, Unauthorized, SuccessWithNoIdentity> input
    )
        : base(input) { }

    public static KeyPairLoadResult GetSuccess(UserKeyPair keyPair)
    {
        return new KeyPairLoadResult(new SuccessWithIdentity { KeyPair = keyPair });
    }

    public static KeyPairLoadResult GetUnauthorized()
    {
        return new KeyPairLoadResult(new Unauthorized());
    }

    public static KeyPairLoadResult GetNoIdentity()
    {
        return new KeyPairLoadResult(new SuccessWithNoIdentity());
    }

    public bool IsAuthorized
    {
        // IsT1 is the Unauthorized case, so this is true for both success outcomes.
        get => !IsT1;
    }

    public bool EmptyIdentity
    {
        get => IsT2;
    }

    public bool IsSuccessWithIdentity
    {
        get => IsT0;
    }
}
