using System;
using System.Collections.Generic;

namespace EvriLix.Logging;

/// <summary>
/// Lookup tables. Each dictionary maps a raw id to its canonical name.
/// </summary>
internal sealed record ActivityMetadata(
    IReadOnlyDictionary<long, string> KnownIds,
    IReadOnlyDictionary<Guid, string> KnownNodeIds,
    IReadOnlyDictionary<int, string> ProcessNames);
