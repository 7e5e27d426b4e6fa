using Autofac;

namespace EvriLix.FeatureToggle
{
	public class FeatureConfigModule: Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// Only the remote-backed service is registered; the local file variant is not wired in
			// here.
			builder.RegisterType<DevCycleFeatureToggleService>().AsImplementedInterfaces();
		}
	}
}
