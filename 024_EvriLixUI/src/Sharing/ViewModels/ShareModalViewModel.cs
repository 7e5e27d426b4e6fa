/*
 * Callback for leaving the share modal; the success label and refresh options both default to
 * false.
 */
namespace EvriLix.UI.Sharing.ViewModels;

public delegate void ShareModalGoBackAction(bool showSuccessLabel = false, bool shouldRefresh = false);
