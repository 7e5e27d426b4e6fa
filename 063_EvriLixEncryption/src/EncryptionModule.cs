using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.Encryption;

/// <summary>
/// Registers the cryptographic primitives; every engine version (V3, V4, Migration) uses the same ones.
/// </summary>
public class EncryptionModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<Sodium>().As<ISodium>().SingleInstance();
    }

    public class V3 : EncryptionModule
    {
    }

    public class V4 : EncryptionModule
    {
    }

    public class Migration : EncryptionModule
    {
    }
}
