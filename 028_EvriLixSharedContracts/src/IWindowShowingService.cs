/*
 * Opens windows of any type with a parameterless constructor, given either a ready view model or a
 * factory that builds one. ShowAwaitableWindow returns a Task to await, with optional
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IWindowShowingService
{
    void ShowWindow<TWindow>(object viewModel) where TWindow : new();

    void ShowWindow<TWindow, TViewModel>(Func<TViewModel> viewModelFactory)
        where TWindow : new();

    Task ShowAwaitableWindow<TWindow, TViewModel>(Func<TViewModel> viewModelFactory,
        CancellationToken cancellationToken = default)
        where TWindow : new();

    /// <summary>
    /// This overload requires the view model to be disposable.
    /// </summary>
    void ShowWindowWithLifetime<TWindow, TViewModel>(Func<TViewModel> viewModelFactory)
        where TWindow : new()
        where TViewModel : IDisposable;
}
