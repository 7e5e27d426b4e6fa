/*
 * Constructor half of the WinForms application context: it keeps the main window service and
 * starts the startup chain fire-and-forget through async void.
 */
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.App;

public partial class DalneRiolicationContext
{
    public DalneRiolicationContext(IComponentContext context)
    {
        _mainWindowService = context.Resolve<IMainWindowService>();

        SignalStartup(context);
    }

    private static async void SignalStartup(IComponentContext context)
    {
        var initChain = context.Resolve<IStartupChain>();

        await initChain.Init();
    }
}
