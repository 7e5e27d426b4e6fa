/*
 * Module initializer that holds an injected instance loader and records the module as enabled once
 * Initialize is called.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.CloudUI.ModuleInfra;

public class CloudModuleInitializer : IClientAppModuleInitializer
{
    private readonly IInstanceLoader _instanceLoader;
    /// <summary>
    /// Starts false and is set to true only by Initialize.
    /// </summary>
    private bool _isModuleEnabled;

    public CloudModuleInitializer(IInstanceLoader instanceLoader)
    {
        _instanceLoader = instanceLoader;
    }

    public void Initialize()
    {
        _isModuleEnabled = true;
    }
}
