using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase;

namespace EvriLix.Data
{
    /// <summary>
    /// Checks a name the user gives a new, renamed or converted locker before anything is done on
    /// disk: it must be a usable folder name, not too long, and free in the folder that will hold it.
    /// The error is the text the dialogs show.
    /// </summary>
    public static class LockerNameValidator
    {
        public static Result ValidateNewLockerName(string name, string lockerPath, LockerType lockerType)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Result.Fail(Strings.TheFileNameYouSpecifiedCouldNotBeUsed);
            }

            if (!name.IsValidFileNameSymbols())
            {
                return Result.Fail(Strings.FileNameContainsInvalidCharacters);
            }

            if (name.EndsWith(" "))
            {
                return Result.Fail(Strings.FileNameHasATrailingSpace);
            }

            if (name.Length > Constants.MaxLockerNameLength)
            {
                return Result.Fail(Strings.NameTooLongError);
            }

            // Both kinds of locker are a ".locker" folder on disk; a file of that name blocks it too.
            var containerPath = IO.PathCombine(lockerPath ?? string.Empty, LockerContainerPath.Extended(name));
            if (IO.DirectoryExists(containerPath) || IO.FileExists(containerPath))
            {
                return Result.Fail(Strings.LockerWithThisNameAlreadyExists);
            }

            return Result.Ok();
        }
    }
}
