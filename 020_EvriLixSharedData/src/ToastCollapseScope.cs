namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; PerAggregationKey is the default.
/// </summary>
public enum ToastCollapseScope
{
  PerAggregationKey,
  PerCategory,

  // The name that the EvriLix.Core notification composers use.
  Category = PerCategory
}
