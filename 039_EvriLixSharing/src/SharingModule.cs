using Autofac;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Sharing.Services;

namespace EvriLix.Sharing;

/// <summary>
/// Registers the sharing services. The identities mapping serves every shell; the invitations
/// through the V4 journals only V4, while V3 and Migration get the no-op invitations service that
/// the invitations list still takes. The sharing data access, which the share dialogs take, reads the V4 journals: V4 only.
/// </summary>
public class SharingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<IdentitiesMappingService>().As<IIdentitiesMappingService>().As<EvriLix.Shared.Contracts.IIdentitiesMappingService>().SingleInstance();
    }

    public class V3 : SharingModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<NoOpSharingInvitationsService>().As<ISharingInvitationsService>().As<EvriLix.Shared.Contracts.ISharingInvitationsService>().SingleInstance();
        }
    }

    public class V4 : SharingModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<SharingInvitationsService>().As<ISharingInvitationsService>().As<EvriLix.Shared.Contracts.ISharingInvitationsService>().SingleInstance();
            builder.RegisterType<SharingDataAccess>().As<EvriLix.Shared.Contracts.ISharingDataAccess>().SingleInstance();
        }
    }

    public class Migration : SharingModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<NoOpSharingInvitationsService>().As<ISharingInvitationsService>().As<EvriLix.Shared.Contracts.ISharingInvitationsService>().SingleInstance();
        }
    }
}
