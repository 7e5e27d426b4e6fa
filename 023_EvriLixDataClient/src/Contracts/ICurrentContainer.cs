/*
 * Holds at most one current locker container, exposed through HasValue and Value. It can be set up
 * from defaults, an existing path, a conversion or a supplied container, and it offers load,
 * unload and idle-unmount calls.
 */
namespace EvriLix.Data.Client.Contracts;

using System.Threading.Tasks;

using Core.Functional;

using Data.Contracts;
using Data.Enums;
using Data.Lockers;

public interface ICurrentContainer
{
    bool IsCloudLocker { get; }

    string NavigationPathAfterLoad { get; set; }

    bool HasValue { get; }

    ILockerContainer Value { get; }

    Locker GetLocker();

    Task InitializeDefault(LockerSource source);

    Task InitializeWithExisting(string lockerPath, LockerSource source);

    Task InitializeConvertToLocker(string lockerPath);

    void Initialize(ILockerContainer container);

    Task LoadLocker(string lockerPath);

    /// <summary>
    /// Load wraps its LockerLoadResult in a Result; a null source is allowed.
    /// </summary>
    Task<Result<LockerLoadResult>> Load(LockerSource? loadSource = null);

    Task Unload();

    Task TryUnmountIfIdle();

    void CancelTryUnmountIfIdle();
}
