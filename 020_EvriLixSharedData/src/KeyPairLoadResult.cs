/*
 * Three-way OneOf result: T0 holds a loaded key pair, T1 means unauthorized, and T2 means success
 * without identity. The constructor is protected, so outside subclasses the static factories build
 * instances. IsAuthorized is true for both success cases.
 */
using OneOf;

namespace EvriLix.Shared.Data;

public class KeyPairLoadResult : OneOfBase<SuccessWithIdentity, Unauthorized, SuccessWithNoIdentity>
{
    protected KeyPairLoadResult(OneOf<SuccessWithIdentity, Unauthorized, SuccessWithNoIdentity> input)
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

    public bool IsAuthorized => !IsT1;

    public bool EmptyIdentity => IsT2;

    public bool IsSuccessWithIdentity => IsT0;
}
