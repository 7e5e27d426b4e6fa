/*
 * Parses the startup arguments as command-line configuration and exposes two boolean flags read
 * from it.
 */
using System;
using Microsoft.Extensions.Configuration;
using EvriLix.App.Contracts;
using EvriLix.App.Models;

namespace EvriLix.App.Services.LaunchArguments;

internal class StartupArgsProvider : IStartupArgsProvider
{
  private readonly Lazy<IConfiguration> _configuration;
  /// <summary>
  /// A flag is true only when its key is present and parses as true: "--PostForcedUpdate=true"
  /// gives true, while a missing key or "=yes" gives false.
  /// </summary>
  public bool IsLaunchPostUpdate => bool.TryParse(_configuration.Value["PostForcedUpdate"], out var value) && value;
  public bool IsLaunchPostCrash => bool.TryParse(_configuration.Value["PostCrash"], out var value) && value;

  public StartupArgsProvider(LaunchArgs launchArgs)
  {
    _configuration = new Lazy<IConfiguration>(GetConfiguration(launchArgs.StartupArgs));
  }

  private static IConfiguration GetConfiguration(string[] args)
  {
    var builder = new ConfigurationBuilder();
    builder.AddCommandLine(args);

    return builder.Build();
  }
}
