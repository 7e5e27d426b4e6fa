namespace EvriLix.UI;

/// <summary>
/// Delegate to handle going back from file sharing modal.
/// </summary>
/// <param name="showSuccessLabel">Does success panel contain a success label to display</param>
/// <param name="shouldRefresh">Flag that indicates if refresh should happen on go back action</param>
public delegate void ShareModalGoBackAction(bool showSuccessLabel = false, bool shouldRefresh = false);
