/*
 * Exposes an R3 observable that emits read-only lists of row view models.
 */
using System.Collections.Generic;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI;

public interface ISyncActionRowsSource
{
    Observable<IReadOnlyList<BaseViewModel>> Rows { get; }
}
