using Autofac;
using EvriLix.CloudStorage.Contracts;
using EvriLix.CloudStorage.Services;

namespace EvriLix.CloudStorage;

public class CloudStorageModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<CloudStorageApiService>()
            .As<ICloudStorageApiService>()
            .SingleInstance();

        builder.RegisterType<CloudStorageService>()
            .As<Shared.Contracts.CloudStorage.ICloudStorageService>()
            .As<Shared.Contracts.ICloudStorageService>()
            .SingleInstance();

        builder.RegisterType<CloudStorageQuotaProvider>()
            .As<Shared.Contracts.IQuotaProvider>()
            .SingleInstance();
    }

    public class V3 : CloudStorageModule
    {
    }

    public class V4 : CloudStorageModule
    {
    }

    public class Migration : CloudStorageModule
    {
    }
}
