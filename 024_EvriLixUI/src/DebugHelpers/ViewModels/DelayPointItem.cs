/*
 * Binds one debug delay point to a slider, an editable text field and a live countdown. The slider
 * and the text setter both write the delay through the service, converting between slider position
 * and milliseconds on a logarithmic scale that tops out at 60000 ms, then raise change notices for
 * the derived text properties. HandleDelayEvent counts overlapping start and stop events. The
 * first start records an end time and runs a 50 ms timer that refreshes RemainingTimeText until
 * the count drops back to zero.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.SyncEngine;
using R3;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class DelayPointItem : ObservableObject
{
    private readonly IDebugDelayService _service;
    private readonly System.TimeProvider _dispatcherProvider;

    [ObservableProperty] private double _sliderValue;
    [ObservableProperty] private int _activeCount;
    [ObservableProperty] private string _remainingTimeText = "";
    [ObservableProperty] private bool _isActive;

    /// <summary>
    /// End time of the delay that took the count from zero to one; overlapping delays that start
    /// later do not move it, so the countdown follows only the first one.
    /// </summary>
    private DateTimeOffset _firstDelayEndTime;
    private IDisposable? _countdownTimer;

    public DelayPointItem(
        IDebugDelayService service,
        DebugDelayPoint point,
        string category,
        string displayName,
        string description,
        ITimeProvidersSource timeProvidersSource)
    {
        _service = service;
        _dispatcherProvider = timeProvidersSource.Dispatcher;
        Point = point;
        DisplayName = displayName;
        Category = category;
        Description = description;
        var currentMs = (int)service.GetDelay(point).TotalMilliseconds;
        // The backing field is written directly so OnSliderValueChanged does not fire and write a
        // round-tripped value back to the service during construction.
        _sliderValue = MsToSlider(currentMs);
    }

    public DebugDelayPoint Point { get; }
    public string DisplayName { get; }
    public string Category { get; }
    public string Description { get; }
    public string FormattedDelay => FormatDelay(_service.GetDelay(Point));
    public string EditableDelay
    {
        get => FormattedDelay;
        set
        {
            var ms = ParseDelay(value);
            // Unparsable text gives -1, and negative input such as "-5s" gives -5000, so both are
            // ignored and the stored delay stays unchanged.
            if (ms < 0) return;

            _service.SetDelay(Point, TimeSpan.FromMilliseconds(ms));
            // The backing field is set directly so OnSliderValueChanged does not write the slider's
            // rounded or clamped delay back over the typed value.
            _sliderValue = MsToSlider(ms);
            // These notices are raised by hand because writing the field skips the generated
            // setter's notification.
            OnPropertyChanged(nameof(SliderValue));
            OnPropertyChanged(nameof(FormattedDelay));
            OnPropertyChanged(nameof(EditableDelay));
        }
    }

    partial void OnSliderValueChanged(double value)
    {
        // Example: slider 500 gives normalized 0.5, and 10^2 = 100, so (100-1)/9999*60000 ≈ 594
        // ms.
        var ms = SliderToMs(value);
        _service.SetDelay(Point, TimeSpan.FromMilliseconds(ms));
        OnPropertyChanged(nameof(FormattedDelay));
        OnPropertyChanged(nameof(EditableDelay));
    }

    public void HandleDelayEvent(EvriLix.Shared.Contracts.DebugDelayEvent evt)
    {
        if (evt.IsStarting)
        {
            ActiveCount++;
            IsActive = true;
            if (ActiveCount == 1)
            {
                _firstDelayEndTime = _dispatcherProvider.GetLocalNow() + evt.Duration;
                StartCountdown();
            }
        }
        else
        {
            // Clamped so a stop with no matching start cannot push the count below zero.
            ActiveCount = Math.Max(0, ActiveCount - 1);
            if (ActiveCount == 0)
            {
                IsActive = false;
                StopCountdown();
                RemainingTimeText = "";
            }
        }
    }

    private void StartCountdown()
    {
        // Disposes any earlier timer so only one countdown subscription is alive.
        StopCountdown();
        // The first tick fires at once and later ticks every 50 ms, driven by the same time
        // provider that computed the end time.
        _countdownTimer = R3.Observable
            .Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(50), _dispatcherProvider)
            .Subscribe(_ => UpdateRemainingTime());
    }

    private void StopCountdown()
    {
        _countdownTimer?.Dispose();
        _countdownTimer = null;
    }

    private void UpdateRemainingTime()
    {
        var remaining = _firstDelayEndTime - _dispatcherProvider.GetLocalNow();
        // After the end time passes, the text is blanked, but the timer keeps ticking until the
        // stop event arrives.
        if (remaining <= TimeSpan.Zero)
        {
            RemainingTimeText = "";
            return;
        }
        // For example, 2.34 s left shows "2.3s" and 0.45 s left shows "450ms".
        RemainingTimeText = remaining.TotalSeconds >= 1
            ? $"{remaining.TotalSeconds:F1}s"
            : $"{(int)remaining.TotalMilliseconds}ms";
    }

    internal static int SliderToMs(double slider)
    {
        if (slider <= 0) return 0;
        // Slider values above 1000 are clamped, so they all map to 60000 ms.
        var normalized = Math.Clamp(slider / 1000.0, 0, 1);
        // Exponential curve from 0 to 60000ms: slider 500 ≈ 0.6s, slider 800 ≈ 9.5s, slider 1000 = 60s
        return (int)Math.Round((Math.Pow(10, normalized * 4) - 1) / 9999.0 * 60000.0);
    }

    internal static double MsToSlider(int ms)
    {
        if (ms <= 0) return 0;
        var normalized = Math.Clamp(ms / 60000.0, 0, 1);
        // Inverse of SliderToMs: 594 ms gives 0.0099*9999+1 ≈ 100, log10 of that is 2, and
        // 2/4*1000 = 500.
        return Math.Clamp(Math.Log10(normalized * 9999 + 1) / 4 * 1000, 0, 1000);
    }

    private static string FormatDelay(TimeSpan delay)
    {
        var ms = (int)delay.TotalMilliseconds;
        // For example, 450 ms shows "450ms", 1500 ms shows "1.5s" and 90000 ms shows "1.5m".
        return ms == 0 ? "off" : ms < 1000 ? $"{ms}ms" : ms < 60000 ? $"{ms / 1000.0:F1}s" : $"{delay.TotalMinutes:F1}m";
    }

    internal static int ParseDelay(string input)
    {
        // The "off" match is exact and runs before trimming, so "OFF" or " off" falls through
        // every branch and returns -1.
        if (string.IsNullOrWhiteSpace(input) || input == "off") return 0;
        input = input.Trim();

        // "500ms" gives 500, "1.5m" gives 90000 and "2s" gives 2000. The number text is parsed
        // with double.TryParse in the current culture.
        if (input.EndsWith("ms", StringComparison.OrdinalIgnoreCase) && double.TryParse(input[..^2], out var msVal))
            return (int)Math.Round(msVal);
        if (input.EndsWith("m", StringComparison.OrdinalIgnoreCase) && double.TryParse(input[..^1], out var minVal))
            return (int)Math.Round(minVal * 60000);
        if (input.EndsWith("s", StringComparison.OrdinalIgnoreCase) && double.TryParse(input[..^1], out var sVal))
            return (int)Math.Round(sVal * 1000);
        if (double.TryParse(input, out var bare))
            return (int)Math.Round(bare * 1000); // bare number = seconds

        return -1; // invalid
    }
}
