/*
 * Registers the authentication view model and dialog service with Autofac, each as one shared
 * instance per container.
 */
using Autofac;
using EvriLix.AuthenticationUI.Interfaces;
using EvriLix.AuthenticationUI.Services;
using EvriLix.AuthenticationUI.ViewModels;
using EvriLix.Core.Modules;

namespace EvriLix.AuthenticationUI.ModuleInfra
{
	public class AuthenticationModule : EvriLixModule
	{
		protected override void RegisterTypes(ContainerBuilder builder)
		{
			builder.RegisterType<ConfirmMasterPasswordViewModel>().SingleInstance();
			// Exposed only as IAuthenticationDialogService, so the concrete class is not
			// registered under its own type.
			builder.RegisterType<AuthenticationDialogService>().As<IAuthenticationDialogService>().SingleInstance();
		}
	}
}
