using Autofac;
using FeatureConfig.Abstractions;
using Microsoft.Extensions.Logging;
using EvriLix.Core;
using EvriLix.Core.Functional;
using EvriLix.Shared;
using EvriLix.Shared.Services.ApiClient;
using EvriLix.Shared.Services.ApiClient.Handlers;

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

			// The feature config, created once as the App's CoreModule creates it, over the default
			// HttpClient that the App's SharedModule builds; the preloader synchronizes it at start.
			builder.RegisterType<RequestRetryHandler>();
			builder.Register(ctx => new HttpClientFactory(SocketsHttpHandlerProvider.CreateDefaultSocketsHttpHandler()).CreateDefaultHttpClient(ctx))
				.SingleInstance();
			builder.Register(ctx => new FeatureConfigRegistrar(ctx.Resolve<ILoggerFactory>(), ctx.Resolve<DefaultHttpClient>()).CreateFeatureConfig())
				.As<IFeatureConfig>()
				.SingleInstance();
			builder.RegisterType<FeatureConfigPreloader>()
				.As<IRequireInitAfterCreate>()
				.SingleInstance();
		}
	}
}
