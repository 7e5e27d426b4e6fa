/*
 * Opens existing lockers, creates local or cloud lockers, and converts folders into lockers.
 * Creation returns a Result wrapping a LockerCreateResult, and conversion returns a Result
 * wrapping a string. The parameterless OpenLocker and OpenLockerWithResult report success as a
 * bool.
 */
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Services;

public interface ILockerInitializer
{
  Task<bool> OpenLocker();

  Task OpenLocker(string lockerPath, LockerSource source);

  Task<bool> OpenLockerWithResult(Locker locker);

  Task<Result<LockerCreateResult>> CreateLocalLocker(string lockerPath, LockerSource source);

  Task<Result<LockerCreateResult>> CreateCloudLocker(string lockerName, LockerSource source);

  Task<Result<string>> ConvertToLocker(string lockerPath, string sourcePath, ConvertToLockerType type, LockerSource source);
}
