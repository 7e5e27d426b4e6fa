/*
 * Supplies two TimeProvider instances, a default one and one named Dispatcher, so time can be
 * injected.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Contracts;

[SuppressMessage("ReSharper", "TypeParameterCanBeVariant")]
public interface ITimeProvidersSource
{
    TimeProvider Default { get; }
    TimeProvider Dispatcher { get; }
}
