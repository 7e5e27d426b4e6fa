/*
 * Reports false when any decrypted cloud locker has a configuration major version below 3. It
 * loads the locker items and decrypts the locker-properties ones through the value decryptor,
 * starting them from a parallel query and awaiting them all. Items whose decryption failed are
 * dropped, and the remaining ones are kept only where IsCloudLocker is true. On the first
 * unsupported version it awaits a change to the MainRequested and ModalsClosed states, reports a
 * warning carrying that version and returns false. Otherwise it returns true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using EvriLix.VaultManager.Exceptions;
using EvriLix.VaultManager.Extensions;

namespace EvriLix.VaultManager;

internal class LockersVersionValidator : ILockersVersionValidator
{
    /// <summary>
    /// Compared with the major part only: "2.9.0" has major 2 and fails, while "3.0.0" and "3.1.4"
    /// pass.
    /// </summary>
    private const int MINIMAL_LOCKER_VERSION_SUPPORTED = 3;

    private readonly IExceptionHandler<LockersVersionValidator> _exceptionHandler;
    private readonly IItemsRepository _itemsRepository;
    private readonly IValueDecryptor _valueDecryptor;
    private readonly IApplicationStateManager _applicationStateManager;

    public LockersVersionValidator(IExceptionHandler<LockersVersionValidator> exceptionHandler, IItemsRepository itemsRepository, IValueDecryptor valueDecryptor, IApplicationStateManager applicationStateManager)
    {
        _exceptionHandler = exceptionHandler;
        _itemsRepository = itemsRepository;
        _valueDecryptor = valueDecryptor;
        _applicationStateManager = applicationStateManager;
    }

    public async Task<bool> AreLockerVersionsValid()
    {
        // Only locker definition items are decrypted, in parallel; items that fail or turn out to be
        // shadow lockers come back as None and are dropped, so they never block the check.
        var corruptedLockers = (await Task.WhenAll((await _itemsRepository.GetLockerItems()).AsParallel()
            .Where(i => i.Type is VaultItemType.LockerProperties)
            .Select(DecryptSingle)))
            .Where(v => v.IsT0)
            .Select(v => v.AsT0)
            .Where(v => v.IsCloudLocker());

        // Despite its name, corruptedLockers holds every decrypted cloud locker, and only the
        // first one below the floor is reported. new Version throws on null or on a string without
        // at least major.minor, such as "3", and that exception leaves this method uncaught.
        var unsupportedVersion = corruptedLockers.FirstOrDefault(v => new Version(v.ConfigVersion).Major < MINIMAL_LOCKER_VERSION_SUPPORTED);

        if (unsupportedVersion != null)
        {
            // The two flags are combined into one state value, and the change is awaited before
            // the warning is raised.
            await _applicationStateManager.ChangeStateWhenAll(
                AppState.MainRequested | AppState.ModalsClosed);
            _exceptionHandler.HandleAsWarning(new UnsupportedLockerException(unsupportedVersion.ConfigVersion));

            return false;
        }

        return true;
    }

    /// <summary>
    /// Turns each decryption outcome into a value so that one bad item cannot fault Task.WhenAll.
    /// Shadow lockers are skipped silently; any other failure is logged as an error and then
    /// skipped.
    /// </summary>
    private async Task<OneOf<DecryptedLockerDefinition, None>> DecryptSingle(VaultItem item)
    {
        try
        {
            return await _valueDecryptor.GetFolderValue(item);
        }
        catch (ShadowLockerException)
        {
            return new None();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Locker properties item decryption error while checking the version.");
            return new None();
        }
    }
}
