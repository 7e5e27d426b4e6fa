/*
 * Registers one side of a synchronized value pair in an Autofac container. The owner and consumer
 * methods mirror each other. Each registers its own class as one shared instance, its nested
 * GrpcServer as an IPC service, and an IPC client for the other side's interface, routed through
 * clientRouter.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Logging.Interfaces;
using System;
using System.Reactive.Concurrency;

namespace EvriLix.Core.SynchronizedValue
{
	public static class AutofacExtensions
	{
		public static ContainerBuilder RegisterSynchronizedValueOwner<TValue>(this ContainerBuilder builder, ChainableRoutingIpcClient clientRouter)
		{
			// The factory is matched by the constructor parameter name schedulerFactory, so
			// renaming that parameter breaks injection. Each call creates an EventLoopScheduler on
			// one named thread. AsSelf and SingleInstance hand GrpcServer, which takes the
			// concrete class, the same object that ISynchronizedValue resolves to.
			builder.RegisterType<SynchronizedValueOwner<TValue>>()
				.WithParameter((p, c) => p.Name == "schedulerFactory", (p, c) => (Func<string, EventLoopScheduler>)(name => new EventLoopScheduler(ts => new System.Threading.Thread(ts) { Name = name })))
				.As<ISynchronizedValue<TValue>>()
				.AsSelf()
				.SingleInstance();

			builder.RegisterGrpcServiceType<SynchronizedValueOwner<TValue>.GrpcServer>();
			builder.RegisterClientOfType<ISynchronizedValueConsumer<TValue>>(clientRouter);

			return builder;
		}

		public static ContainerBuilder RegisterSynchronizedValueConsumer<TValue>(this ContainerBuilder builder, ChainableRoutingIpcClient clientRouter)
		{
			builder.RegisterType<SynchronizedValueConsumer<TValue>>()
				.WithParameter((p, c) => p.Name == "schedulerFactory", (p, c) => (Func<string, EventLoopScheduler>)(name => new EventLoopScheduler(ts => new System.Threading.Thread(ts) { Name = name })))
				.As<ISynchronizedValue<TValue>>()
				.AsSelf()
				.SingleInstance();

			builder.RegisterGrpcServiceType<SynchronizedValueConsumer<TValue>.GrpcServer>();
			builder.RegisterClientOfType<ISynchronizedValueOwner<TValue>>(clientRouter);

			return builder;
		}
	}
}
