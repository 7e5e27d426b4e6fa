using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal partial class FileTreeBuilder
{
    /// <summary>
    /// Gives each locker a folder name that no locker before it in the array holds (compared as
    /// Windows does, ignoring case): the first keeps its plain name; a later duplicate keeps the
    /// name of the folder that already stands for it under the sync root, when that one is free,
    /// and otherwise takes the first free "Name (2)", "Name (3)", ...
    /// </summary>
    private void MakeLockerNamesUnique(Locker[] lockers)
    {
        var takenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<Guid, string>? presentNames = null;

        for (var i = 0; i < lockers.Length; i++)
        {
            var locker = lockers[i];
            if (takenNames.Add(locker.Name))
            {
                continue;
            }

            presentNames ??= GetPresentLockerNames();
            if (presentNames.TryGetValue(locker.Id, out var presentName) && takenNames.Add(presentName))
            {
                lockers[i] = locker with { Name = presentName };
                continue;
            }

            var number = 2;
            string uniqueName;
            while (!takenNames.Add(uniqueName = $"{locker.Name} ({number})"))
            {
                number++;
            }

            _logger.LogInformation("Locker `{LockerId}` shares its name with another locker; its folder is named with suffix ({Number})", locker.Id, number);
            lockers[i] = locker with { Name = uniqueName };
        }
    }
}
