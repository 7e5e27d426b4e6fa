// Stand-in for the native core (ralveria): the session's static entry points (unlock, device registration, the
// access token, remote observation, the event receiver), which the bindings hand to the core; the core is not in
// this repository, so each ends at once through NativeCore (Module1.cs beside this file) with a failed result or an
// unavailable transaction.
using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's session: unlocking the user's data, device registration, the access token, remote observation and
/// the event receiver. Each call goes to the native core.
/// </summary>
public abstract class Session
{
    public static Task<Result<UnlockTransaction>> Unlock(byte[] deviceSecret, UserSettings settings) => NativeCore.FailAsync<UnlockTransaction>();
    public static DeviceRegistrationTransaction RegisterDevice(byte[] privateKey, UserSettings settings) => new NativeCore.UnavailableDeviceRegistrationTransaction();
    public static Result<Uuid> DeriveDeviceId(byte[] deviceSecret) => NativeCore.Fail<Uuid>();
    public static Task<Result<object>> Close() => NativeCore.FailAsync<object>();
    public static Result<object> Subscribe(EventReceiver receiver) => NativeCore.Fail<object>();
    public static Result<object> Unsubscribe() => NativeCore.Fail<object>();
    public static Transaction StartObservingRemote() => new NativeCore.UnavailableTransaction();
    public static Task<Result<object>> StopObservingRemote() => NativeCore.FailAsync<object>();
    public static QuotaTransaction GetQuota() => new NativeCore.UnavailableQuotaTransaction();
    public static Result<object> NotifyNetworkChanged(ConnectivityState state) => NativeCore.Fail<object>();
    public static Task<Result<ShareLinkUnlockTransaction>> UnlockShareLink(ShareLinkSettings settings) => NativeCore.FailAsync<ShareLinkUnlockTransaction>();
    public static Result<object> SetToken(string token) => NativeCore.Fail<object>();
}
}
