/*
 * A Caliburn screen for a toast that closes itself. The constructor turns seconds into Interval
 * and creates one timer with that length. Setting IsOpen to true starts the timer; when it elapses
 * the timer stops and IsOpen becomes false, which closes the screen through TryCloseAsync. Setting
 * IsOpen to false directly closes it at once. Changing Interval later does not affect the timer
 * that was already created.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Xaml.Behaviors;
using EvriLix.Application.Interfaces;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;
using EvriLix.SystemBase;
using Timer = System.Timers.Timer;

namespace EvriLix.Toast.ViewModels {
  public class ToastViewModel : Screen, IToast {
    private UIElement _placementTarget;
    private Timer _timer;
    private bool _isOpen;

    private string _text;
    private TimeSpan _interval;

    public bool IsOpen {
      get => _isOpen;
      set {
        Set(ref _isOpen, value);
        if (value) {
          _timer.Start();
          return;
        }

        Close();
      }
    }

    public string Text {
      get => _text;
      set => Set(ref _text, value);
    }

    public TimeSpan Interval {
      get => _interval;
      set => Set(ref _interval, value);
    }

    public UIElement PlacementTarget {
      get => _placementTarget;
      set => Set(ref _placementTarget, value);
    }

    /// <summary>
    /// Example: timeToDisplay 3 gives an Interval of 3 seconds, so the timer is set to 3000 ms.
    /// </summary>
    public ToastViewModel(int timeToDisplay) {
      Interval = TimeSpan.FromSeconds(timeToDisplay);
      CreateTimer();
    }

    private void CreateTimer() {
      if (_timer != null) {
        return;
      }

      _timer = new Timer {
        Interval = Interval.TotalMilliseconds,
        AutoReset = true
      };
      _timer.Elapsed += OnTimerElapsed;
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs) {
      // The timer is stopped first because AutoReset would otherwise make it fire again every
      // interval.
      _timer.Stop();
      IsOpen = false;
    }

    public async Task Close() {
      await TryCloseAsync();
    }
  }
}
