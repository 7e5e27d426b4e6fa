/*
 * Immutable record holding a module's name, base address, size and version.
 */
using System;

namespace EvriLix.Shared;

internal sealed record LoadedModule(
    string Name,
    ulong BaseAddress,
    uint Size,
    System.Version Version);
