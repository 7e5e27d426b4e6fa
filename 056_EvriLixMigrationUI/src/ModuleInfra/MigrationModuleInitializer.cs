/*
 * Module initializer that stores the instance loader it receives at construction. It sets an
 * enabled flag when Initialize runs, and the flag stays false until then.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.MigrationUI.ModuleInfra;

public partial class MigrationModuleInitializer : IClientAppModuleInitializer
{
    private readonly IInstanceLoader _instanceLoader;
    private bool _isModuleEnabled;

    public MigrationModuleInitializer(IInstanceLoader instanceLoader)
    {
        _instanceLoader = instanceLoader;
    }

    public void Initialize()
    {
        _isModuleEnabled = true;
    }
}
