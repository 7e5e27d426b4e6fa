/*
 * Tallies how many files the reconciler assigned to each action, and keeps the paths for every
 * action except DoNothing. The concurrent collections let AddFile run from several threads at
 * once. GetStatsResult then renders the counts, largest first, and lists each recorded path after
 * passing it through the hash converter.
 */
using System.Collections.Concurrent;
using System.Text;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Data.Models.V4;

public class ReconcilerStats
{
    private readonly IPathHashConverter _pathHashConverter;

    private readonly ConcurrentDictionary<ReconcilerV4Action, int>
        _actionCounts = new ConcurrentDictionary<ReconcilerV4Action, int>();

    private readonly ConcurrentDictionary<ReconcilerV4Action, ConcurrentBag<string>> _actionFiles =
        new ConcurrentDictionary<ReconcilerV4Action, ConcurrentBag<string>>();

    public ReconcilerStats(IPathHashConverter pathHashConverter)
    {
        _pathHashConverter = pathHashConverter;
        // Seeding every enum value with zero makes actions that never occur still appear in the
        // report with a count of 0.
        foreach (ReconcilerV4Action action in Enum.GetValues(typeof(ReconcilerV4Action)))
        {
            _actionCounts.TryAdd(action, 0);
        }
    }

    public void AddFile(string path, ReconcilerV4Action action)
    {
        _actionCounts.AddOrUpdate(action, 1, (key, existingValue) => existingValue + 1);

        if (action != ReconcilerV4Action.DoNothing)
        {
            // DoNothing paths are not kept, so the report lists only the files that some action
            // was taken on.
            _actionFiles.GetOrAdd(action, _ => []).Add(path);
        }
    }

    public string GetStatsResult()
    {
        StringBuilder sb = new StringBuilder("Reconciliation statistics:\n");

        foreach ((ReconcilerV4Action action, int count) in _actionCounts.OrderByDescending(x => x.Value))
        {
            sb.AppendLine($"{action}: {count} files");

            if (action != ReconcilerV4Action.DoNothing &&
                _actionFiles.TryGetValue(action, out ConcurrentBag<string>? files) &&
                !files.IsEmpty)
            {
                sb.AppendLine("Files:");
                foreach (string file in files)
                {
                    // Paths are printed only after passing through the converter, not as they were
                    // stored.
                    sb.AppendLine($"  - {_pathHashConverter.GetHashedPath(file)}");
                }
            }
        }

        return sb.ToString();
    }
}
