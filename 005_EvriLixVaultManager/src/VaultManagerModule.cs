/*
 * Autofac module that registers the vault manager's services, each as a single shared instance per
 * container. Most services are exposed only through one named interface. ItemRequestHelper and
 * CorruptedLockersManager are exposed under every interface they implement. Both tree processors
 * are registered as ITreeItemProcessor, so resolving an IEnumerable<ITreeItemProcessor> yields
 * both in registration order, while resolving a single ITreeItemProcessor gives the one registered
 * last.
 */
using Autofac;

namespace EvriLix.VaultManager;

public class VaultManagerModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ItemsApiService>()
            .As<IItemsApiService>()
            .SingleInstance();

        builder.RegisterType<LockersRepository>()
            .As<Shared.Contracts.ILockersRepository>()
            .SingleInstance();

        builder.RegisterType<ValueDecryptor>()
            .As<IValueDecryptor>()
            .SingleInstance();

        builder.RegisterType<ItemUpdateService>()
            .As<Shared.Contracts.IItemUpdateService>()
            .SingleInstance();

        builder.RegisterType<ItemDeleteService>()
            .As<Shared.Contracts.IItemDeleteService>()
            .SingleInstance();

        builder.RegisterType<LockersRepository>()
            .As<Shared.Contracts.ILockersRepository>()
            .SingleInstance();

        builder.RegisterType<LockerCreator>()
            .As<Shared.Contracts.ILockerCreator>()
            .SingleInstance();

        builder.RegisterType<ItemCreateService>()
            .As<IItemCreateService>()
            .SingleInstance();

        builder.RegisterType<ItemsRepository>()
            .As<Shared.Contracts.IItemsRepository>()
            .SingleInstance();

        builder.RegisterType<LockersVersionValidator>()
            .As<Shared.Contracts.ILockersVersionValidator>()
            .SingleInstance();

        builder.RegisterType<ItemRequestHelper>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<CorruptedLockersManager>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // AsImplementedInterfaces adds ITreeItemProcessor again alongside any other interfaces
        // this type implements.
        builder.RegisterType<TreeIconBlobProcessor>()
            .As<ITreeItemProcessor>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<TreeFileProcessor>()
            .As<ITreeItemProcessor>()
            .SingleInstance();

        // One registration serves both interfaces, so the same instance is used for both. Pairs
        // reported through ITreeItemUpdatesReporter therefore reach subscribers resolved through
        // ITreeItemUpdatesSource.
        builder.RegisterType<TreeItemUpdatesService>()
            .As<ITreeItemUpdatesReporter>()
            .As<Shared.Contracts.ITreeItemUpdatesSource>()
            .SingleInstance();
    }

    /// <summary>
    /// The nested subclasses add no registrations, so each one loads exactly the same services as
    /// the base module.
    /// </summary>
    public class V3 : VaultManagerModule
    {
    }

    public class V4 : VaultManagerModule
    {
    }

    public class Migration : VaultManagerModule
    {
    }
}
