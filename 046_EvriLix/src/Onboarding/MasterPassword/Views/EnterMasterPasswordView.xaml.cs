/*
 * Drives the master-password entry view. Once the view has loaded, it wires up visibility, focus
 * and the view model's StartUnlockAnimation event. It also plays an unlock storyboard that the
 * constructor builds once: the lock spins, then two blocks slide apart by distances taken from the
 * view's current width, and on completion the view asks the view model to close. Hiding the view
 * wipes the typed password before the view model hears of the change. Window resizing stays off
 * from the start of the animation until it completes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvriLix.Data.Defaults;
using EvriLix.Application.Utils;
using EvriLix.Core.Extensions;
using EvriLix.Onboarding.MasterPassword.ViewModels;

namespace EvriLix.Onboarding.MasterPassword.Views
{
    public partial class EnterMasterPasswordView
    {
        /// <summary>
        /// Built once by InitUnlockAnimation and reused on every unlock; only the two block targets
        /// change between runs.
        /// </summary>
        private Storyboard _unlockStoryboard = new Storyboard();

        private DoubleAnimation _lockSpinAnimation;
        private DoubleAnimation _rightBlockAnimation;
        private DoubleAnimation _leftBlockAnimation;

        /// <summary>
        /// Fractions of ActualWidth that the blocks travel; at a width of 800 the right block ends
        /// at 600 and the left block at -280.
        /// </summary>
        private const double RIGHT_BLOCK_SHARE = 0.75;
        private const double LEFT_BLOCK_SHARE = 0.35;
        private const int LOCK_SPIN_ROTATION_DEGREES = 90;

        public EnterMasterPasswordViewModel ViewModel => DataContext as EnterMasterPasswordViewModel;

        public EnterMasterPasswordView()
        {
            InitializeComponent();
            InitUnlockAnimation();
            // Handlers that need the view model wait for Loaded, when DataContext is expected to
            // hold an EnterMasterPasswordViewModel.
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs args)
        {
            IsVisibleChanged += EnterMasterPasswordView_IsVisibleChanged;
            ViewModel.StartUnlockAnimation += (s, e) => BeginUnlockAnimation();
            // Loaded can fire again when the view is re-attached to the tree; detaching here keeps
            // every handler from being added twice.
            Loaded -= HookEvents;
            PwMaster.IsVisibleChanged += PwMaster_IsVisibleChanged;
        }

        private void PwMaster_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.InvokeIfNeeded(FocusPasswordBox);
        }

        private void FocusPasswordBox()
        {
            PwMaster.Focus();
            // Focus() alone may set only logical focus; Keyboard.Focus also gives the box keyboard
            // focus, so typing goes straight into it.
            Keyboard.Focus(PwMaster);
        }

        private void EnterMasterPasswordView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            if (!isVisible)
            {
                ClearPassword();
            }
            ViewModel?.VisibilityChanged(isVisible);
        }

        private void BeginUnlockAnimation()
        {
            var window = Window.GetWindow(this);
            if (window is not null)
            {
                window.ResizeMode = ResizeMode.NoResize;
            }
            // Targets are read at start time so the slide matches the current width; resizing
            // during the animation would leave them stale, which is why resizing was just switched
            // off.
            _rightBlockAnimation.To = ActualWidth * RIGHT_BLOCK_SHARE;
            _leftBlockAnimation.To = -(ActualWidth * LEFT_BLOCK_SHARE);
            // Begin(this) resolves the target names set in InitUnlockAnimation within this view's
            // name scope.
            _unlockStoryboard.Begin(this);
        }

        private void InitUnlockAnimation()
        {
            _lockSpinAnimation = new DoubleAnimation
            {
                From = 0,
                To = LOCK_SPIN_ROTATION_DEGREES,
                Duration = new Duration(Constants.LockSpinRotationTime)
            };
            Storyboard.SetTargetName(_lockSpinAnimation, lockSpin.Name);
            // This path requires lockSpin's RenderTransform to be a RotateTransform, and the block
            // paths below require TranslateTransforms, or the storyboard cannot resolve them.
            Storyboard.SetTargetProperty(_lockSpinAnimation,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            // BeginTime holds the slide until the spin has finished; its To value is filled in by
            // BeginUnlockAnimation on each run.
            _rightBlockAnimation = new DoubleAnimation
            {
                From = 0,
                BeginTime = Constants.LockSpinRotationTime,
                Duration = new Duration(Constants.BlockSeparationTime)
            };
            Storyboard.SetTargetName(_rightBlockAnimation, rightBlock.Name);
            Storyboard.SetTargetProperty(_rightBlockAnimation,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            _leftBlockAnimation = new DoubleAnimation
            {
                From = 0,
                BeginTime = Constants.LockSpinRotationTime,
                Duration = new Duration(Constants.BlockSeparationTime)
            };
            Storyboard.SetTargetName(_leftBlockAnimation, leftBlock.Name);
            Storyboard.SetTargetProperty(_leftBlockAnimation,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            // Stop returns the animated properties to their base values when the storyboard ends,
            // instead of holding the final frame.
            _unlockStoryboard.FillBehavior = FillBehavior.Stop;
            _unlockStoryboard.Children.Add(_lockSpinAnimation);
            _unlockStoryboard.Children.Add(_rightBlockAnimation);
            _unlockStoryboard.Children.Add(_leftBlockAnimation);
            _unlockStoryboard.Completed += AnimationCompleted;
        }

        private void AnimationCompleted(object sender, EventArgs e)
        {
            ViewModel?.Close();
            var window = Window.GetWindow(this);
            if (window is not null)
            {
                // Restores resizing, which BeginUnlockAnimation switched off.
                window.ResizeMode = ResizeMode.CanResize;
            }
        }

        private void ClearPassword()
        {
            PwMaster.Clear();
        }
    }
}
