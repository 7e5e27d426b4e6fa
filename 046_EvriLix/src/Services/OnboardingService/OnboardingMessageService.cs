/*
 * Shows onboarding tips as a chain of popups over named elements of a loaded view.
 * CheckViewMessages picks matching tips from the remote config and keeps those whose element is
 * found and visible. It marks the kept tips viewed and queues them. After a 500 ms pause it shows
 * the first tip. Each NextPopupMessage shows the next one, and CloseActivePopupMessage closes the
 * open popup. A generation counter lets a newer check cancel an older one still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Application.Utils;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Popup.Messages;
using EvriLix.Popup.ViewModels;
using EvriLix.Services.OnboardingService.Contracts;
using EvriLix.SystemBase.Utils;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.OnboardingService
{
    [AppScope(Scope.Global)]
    public class OnboardingMessageService : IOnboardingMessageService, IHandle<NextPopupMessage>, IHandle<CloseActivePopupMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IWindowManager _windowManager;
        private readonly CurrentUser _currentUser;
        private readonly IFirebaseConfigManager _firebaseConfigManager;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IAnalyticsService _analyticsService;

        private const int DELAY_BETWEEN_TIPS = 500;
        
        /// <summary>
        /// Tips still to show for the current view; cleared at the start of every check.
        /// </summary>
        private ConcurrentQueue<OnboardingItem> _onboardingQueue = new ConcurrentQueue<OnboardingItem>();
        /// <summary>
        /// Tip count when the queue was filled, used to number the steps.
        /// </summary>
        private int _groupCount;
        private PopupViewModel _lastPopupViewModel;
        /// <summary>
        /// Bumped by each check; a check that finds it changed after its delay stops.
        /// </summary>
        private int _checkGeneration;

        public OnboardingMessageService(IEventAggregator eventAggregator, IWindowManager windowManager, CurrentUser currentUser,
            IFirebaseConfigManager firebaseConfigManager, IUserSettingsManager userSettingsManager, IAnalyticsService analyticsService)
        {
            _eventAggregator = eventAggregator;
            _windowManager = windowManager;
            _currentUser = currentUser;
            _firebaseConfigManager = firebaseConfigManager;
            _userSettingsManager = userSettingsManager;
            _analyticsService = analyticsService;
        }

        public async void CheckViewMessages(FrameworkElement view, bool isRequestedSecondTime = false)
        {
            // A second-time request bypasses the user's tips-allowed setting and, later, the
            // viewed filter.
            if (!_userSettingsManager.GetIsOnboardingTipsAllowed() && !isRequestedSecondTime)
            {
                return;
            }

            if (view == null || string.IsNullOrWhiteSpace(view.Name))
            {
                return;
            }

            // Clearing first drops any tips left from an earlier view, so NextPopupMessage cannot
            // show them.
            _onboardingQueue.Clear();
            var generation = ++_checkGeneration;
            _eventAggregator.PublishOnUIThread(new OnboardingStatusToggled(true));

            _groupCount = 0;
            
            var viewOnboardingItems = GetViewOnboardingItems(view.Name, isRequestedSecondTime);
            // The status has already been published as true here, even when no tips follow.
            if (viewOnboardingItems == null || viewOnboardingItems.Count == 0)
            {
                return;
            }

            foreach (var item in viewOnboardingItems)
            {
                var element = view.FindElementByName<FrameworkElement>(item.ElementName);
                if (element != null && element.IsVisible)
                {
                    item.Element = element;
                    _onboardingQueue.Enqueue(item);
                    // Marked viewed at queue time, before display, so a tip counts as seen even if
                    // this check is later superseded.
                    _userSettingsManager.AddViewedOnboardingItem(item);
                }
            }

            _groupCount = _onboardingQueue.Count;

            await Task.Delay(DELAY_BETWEEN_TIPS);
            // Another check started during the delay and now owns the queue, so this one shows
            // nothing.
            if (generation != _checkGeneration)
            {
                return;
            }

            ShowPopup();
        }

        private void ShowPopup()
        {
            // An empty queue, as after the last tip, leaves onboardingItem null and nothing is
            // shown.
            _onboardingQueue.TryDequeue(out var onboardingItem);
            if (onboardingItem == null)
                return;
            
            // Position of this tip. With 3 queued, the first dequeue leaves 2, giving 1 / 3; the
            // third gives 3 / 3 and sets IsLastPopup true.
            var stepCount = _groupCount - _onboardingQueue.Count;

            _lastPopupViewModel = new PopupViewModel(_eventAggregator, _analyticsService)
            {
                Title = onboardingItem.Title,
                Description = onboardingItem.Description,
                Step = _groupCount > 1 ? $"{stepCount} / {_groupCount}" : string.Empty,
                PlacementTarget = (FrameworkElement)onboardingItem.Element,
                Placement = onboardingItem.PopupPlacement,
                CustomHorizontalOffset = onboardingItem.CustomHorizontalOffset,
                CustomVerticalOffset = onboardingItem.CustomVerticalOffset,
                PopupName = ((OnboardingSettingItem) onboardingItem).PopupName,
                IsLastPopup = stepCount == _groupCount
            };

            dynamic windowSettings = new System.Dynamic.ExpandoObject();
            windowSettings.Owner = System.Windows.Application.Current.MainWindow;

            _windowManager.ShowPopup(_lastPopupViewModel, null, windowSettings);
            _lastPopupViewModel.IsOpen = true;
        }

        private IList<OnboardingItem> GetViewOnboardingItems(string viewName, bool takeViewedTips = false)
        {
            var viewOnboardingItems = new List<OnboardingItem>();

            try
            {
                // A tip matches when the view name is one of its pipe-separated names and its
                // visibility is Both or the user's plan. Unless viewed tips are wanted, no viewed
                // tip may share its view name and app version.
                viewOnboardingItems = GetOnboardingItems()?.Where(item =>
                    item.ViewName.Split('|').Contains(viewName) &&
                    (item.Visibility == OnboardingItemVisibilityEnum.Both ||
                     item.Visibility == _currentUser.User.UserPlan.ToOnboardingEnum()) &&
                    (takeViewedTips || _userSettingsManager.GetViewedOnboardingTips().All(t => t.ViewName != item.ViewName || t.AppVersion != item.AppVersion))).OrderBy(item => item.Sort).ToList();
            }
            catch (Exception)
            {
                // Error reading onboarding tips from firebase json. For some reason invalid values gets in and throws an exceptions.
            }
            
            // On an exception the empty list is returned; if the config holds no items the result
            // is null, which the caller also treats as no tips.
            return viewOnboardingItems;
        }

        private IEnumerable<OnboardingItem> GetOnboardingItems()
        {
            var onboardingItems = _firebaseConfigManager.OnboardingItems.Value;
            return onboardingItems?.OrderBy(item => item.Sort);
        }
        
        public Task HandleAsync(NextPopupMessage message, CancellationToken cancellationToken)
        {
            // Shows the next queued tip, or nothing when the queue is empty.
            ShowPopup();
            return Task.CompletedTask;
        }

        public async Task HandleAsync(CloseActivePopupMessage message, CancellationToken cancellationToken)
        {
            // Closes only the last popup created, and only while it is open.
            if (_lastPopupViewModel?.IsOpen == true)
            {
                await _lastPopupViewModel.Close(true);
            }
        }
    }
}
