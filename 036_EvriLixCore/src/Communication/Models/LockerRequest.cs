/*
 * Wraps a LockerWithErrors and a LocalOperationOnly flag next to the JsonResponse error fields.
 * Every shortcut constructor funnels into the JSON one with NoError and a null message.
 */
namespace EvriLix.Core.Communication.Models;

using Newtonsoft.Json;

using EvriLix.Core.Communication.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;

public class LockerRequest : JsonResponse
{
    [JsonConstructor]
    public LockerRequest(ErrorCode errorCode, string errorMessage, LockerWithErrors locker, bool localOperationOnly = false) : base(errorCode, errorMessage)
    {
        Locker = locker;
        LocalOperationOnly = localOperationOnly;
    }

    /// <summary>
    /// LocalOperationOnly takes its default of false here.
    /// </summary>
    public LockerRequest(LockerWithErrors locker) : this(ErrorCode.NoError, null, locker) { }

    /// <summary>
    /// A plain Locker is wrapped in a new LockerWithErrors, so Locker never holds the object passed
    /// in.
    /// </summary>
    public LockerRequest(Locker locker, bool localOperationOnly = false) : this(ErrorCode.NoError, null, new LockerWithErrors(locker), localOperationOnly) { }

    public LockerWithErrors Locker { get; }

    public bool LocalOperationOnly { get; }
}
