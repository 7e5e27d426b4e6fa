/*
 * Shows windows of any type that has a parameterless constructor. The view model is either passed
 * in directly or built by a factory. One variant returns a Task the caller can await, and the
 * lifetime variant requires the view model to implement IDisposable.
 */
namespace EvriLix.Shared.Contracts.UI;

public interface IWindowShowingService
{
    void ShowWindow<TWindow>(object viewModel)
        where TWindow : new();

    void ShowWindow<TWindow, TViewModel>(Func<TViewModel> viewModelFactory)
        where TWindow : new();

    Task ShowAwaitableWindow<TWindow, TViewModel>(Func<TViewModel> viewModelFactory, CancellationToken cancellationToken = default)
        where TWindow : new();

    void ShowWindowWithLifetime<TWindow, TViewModel>(Func<TViewModel> viewModelFactory)
        where TWindow : new()
        where TViewModel : IDisposable;
}
