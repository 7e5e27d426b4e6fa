/*
 * Caliburn.Micro Screen base for feedback dialogs. Its lifecycle and show hooks are virtual and
 * return completed tasks, so subclasses override only the ones they need. ResolveDialog lets a
 * subclass announce its own completion through the shared event aggregator.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.FeedbackUI.Messages;

namespace EvriLix.FeedbackUI.Screens
{
    public abstract class FeedbackScreen : Screen
    {
        protected readonly IEventAggregator EventAggregator;

        protected FeedbackScreen(IEventAggregator eventAggregator)
        {
            this.EventAggregator = eventAggregator;
        }

        public virtual Task OnShow()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnClose()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnAppShutDown()
        {
            return Task.CompletedTask;
        }

        public virtual Task Show(bool isAutomatic)
        {
            return Task.CompletedTask;
        }

        public virtual Task Show()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Publishes a new ResolveSelfFeedbackMessage on the UI thread; callers await the returned
        /// task to know publishing has finished.
        /// </summary>
        protected Task ResolveDialog()
        {
            return this.EventAggregator.PublishOnUIThreadAsync(new ResolveSelfFeedbackMessage());
        }
    }
}
