/*
 * Creates the WPF Application object when Autofac starts its startables, so Application.Current
 * exists even though the variable is never read.
 */
using System.Windows;
using Autofac;

namespace EvriLix.App.Services;

internal class StartupInitializer : IStartable
{
  public void Start()
  {
    // ReSharper disable once UnusedVariable
    var app = new System.Windows.Application();
  }
}
