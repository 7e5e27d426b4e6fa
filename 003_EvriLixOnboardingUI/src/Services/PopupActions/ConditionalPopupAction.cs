using System;
using System.Threading.Tasks;
using Autofac;
using EvriLix.OnboardingUI.Interfaces;
using EvriLix.OnboardingUI.Models;

namespace EvriLix.OnboardingUI.Services.PopupActions
{
    /// <summary>
    /// Acts as TTrue when the condition holds, else as TFalse; the chosen action is resolved once, at creation.
    /// </summary>
    public abstract class ConditionalPopupAction<TTrue, TFalse> : IPopupAction
        where TTrue : IPopupAction
        where TFalse : IPopupAction
    {
        private readonly IPopupAction _action;

        protected ConditionalPopupAction(IComponentContext componentContext, bool condition)
        {
            _action = condition ? componentContext.Resolve<TTrue>() : componentContext.Resolve<TFalse>();
        }

        public Task Run(OnboardingState state) => _action.Run(state);

        public Task<bool> ShouldShow(OnboardingPopupConfigItem item, OnboardingState state) => _action.ShouldShow(item, state);

        public IObservable<OnboardingState> Result => _action.Result;

        public bool AllowsSkip => _action.AllowsSkip;

        public string Name => _action.Name;
    }
}
