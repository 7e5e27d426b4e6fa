/*
 * Shared base for the feedback screens: a host calls NotifyActivated and NotifyClosed, subclasses
 * react in OnActivated and OnClosed, and they ask to close by raising FormClose with a
 * FeedbackFormAction.
 */
using System;
using Caliburn.Micro;
using EvriLix.Onboarding.Feedback.Enums;

namespace EvriLix.Onboarding.Feedback.ViewModels.Abstract
{
    public abstract class FeedbackFormBaseViewModel : Screen
    {
        public event EventHandler<FeedbackFormAction>? FormClose;

        protected Screen? Owner { get; private set; }

        private void TryClose(bool? dialogResult) => TryCloseAsync(dialogResult);

        protected void TryClose(FeedbackFormAction action) => FormClose?.Invoke(this, action);

        protected virtual void OnActivated() { }
        protected virtual void OnClosed() { }

        /// <summary>
        /// Owner is set before OnActivated, so overrides can already use it.
        /// </summary>
        public void NotifyActivated(Screen owner)
        {
            Owner = owner;
            OnActivated();
        }

        public void NotifyClosed() => OnClosed();
    }
}
