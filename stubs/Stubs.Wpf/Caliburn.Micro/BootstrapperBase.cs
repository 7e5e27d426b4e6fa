// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): the base of an
// application's bootstrapper: it selects the assemblies that hold the views, lets the subclass configure its
// container, hands IoC to it, and follows the WPF Application's start, exit and unhandled exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        protected System.Windows.Application Application { get; set; }

        public void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            if (_useApplication)
            {
                Application = System.Windows.Application.Current
                              ?? throw new InvalidOperationException("The WPF Application must exist before the bootstrapper.");
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
                Application.DispatcherUnhandledException += OnUnhandledException;
            }

            AssemblySource.AddRange(SelectAssemblies());
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies() => new[] { GetType().Assembly };

        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
