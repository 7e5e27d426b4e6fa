/*
 * A chain step that succeeds only once legacy keys are known to be migrated; otherwise it starts a
 * check against the keychain version and fails the current pass.
 */
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Contracts.LegacyKeys;

namespace EvriLix.Migration.Services.AuthChainHandlers;

public class LegacyKeysChainHandler : IChainHandler
{
    private readonly ILegacyKeysService _legacyKeysService;
    private readonly IKeyChainManager _keyChainManager;

    public LegacyKeysChainHandler(ILegacyKeysService legacyKeysService, IKeyChainManager keyChainManager)
    {
        _legacyKeysService = legacyKeysService;
        _keyChainManager = keyChainManager;
    }

    public int OrderNo => 300;

    public bool Handle()
    {
        if (_legacyKeysService.AreLegacyKeysMigrated)
        {
            return true;
        }

        // The returned task is not awaited, so this pass returns false before the check completes;
        // a later pass reads the updated flag.
        _legacyKeysService.CheckIfLegacyKeysAreMigrated(_keyChainManager.KeyChain.Version);

        return false;
    }
}
