/*
 * Tallies reconciliation outcomes per action and builds a text report. AddFile can be called from
 * several threads; it raises the action's count and keeps the path for every action except
 * Untracked. GetStatsResult lists actions by descending count and prints each kept path through
 * the hash converter instead of as raw text.
 */
using System.Collections.Concurrent;
using System.Text;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

public class ReconcilerStats
{
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ConcurrentDictionary<ReconcilerV4Action, int> _actionCounts = new();
    private readonly ConcurrentDictionary<ReconcilerV4Action, ConcurrentBag<string>> _actionFiles = new();

    public ReconcilerStats(IPathHashConverter pathHashConverter)
    {
        _pathHashConverter = pathHashConverter;

        // Seeding every action at zero makes the report list all actions, including ones never
        // seen.
        foreach (ReconcilerV4Action action in Enum.GetValues(typeof(ReconcilerV4Action)))
        {
            _actionCounts.TryAdd(action, 0);
        }
    }

    public void AddFile(string path, ReconcilerV4Action action)
    {
        // AddOrUpdate raises the count atomically for each action.
        _actionCounts.AddOrUpdate(action, 1, (key, existingValue) => existingValue + 1);

        if (action != ReconcilerV4Action.Untracked)
        {
            var bag = _actionFiles.GetOrAdd(action, _ => new ConcurrentBag<string>());
            bag.Add(path);
        }
    }

    public string GetStatsResult()
    {
        var sb = new StringBuilder("Reconciliation statistics:\n");

        foreach (var (action, count) in _actionCounts.OrderByDescending(x => x.Value))
        {
            sb.AppendLine($"{action}: {count} files");

            if (action != ReconcilerV4Action.Untracked && _actionFiles.TryGetValue(action, out var files)
                                                       && !files.IsEmpty)
            {
                sb.AppendLine("Files:");
                // The bag does not keep paths in insertion order, so the listed order can vary.
                foreach (var file in files)
                {
                    sb.AppendLine($"  - {_pathHashConverter.GetHashedPath(file)}");
                }
            }
        }

        return sb.ToString();
    }
}
