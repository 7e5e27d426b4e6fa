/*
 * Base view model for progress bars that keeps value, maximum, indeterminate flag and formatted
 * percentage text as bindable properties. UpdateProgress is the path that turns a progress/total
 * pair into these values, clamping the value to the maximum. Subclasses can replace the format
 * string or the percentage calculation.
 */
using System;
using Caliburn.Micro;

namespace EvriLix.ProgressBar.ViewModels
{
    public abstract class ProgressBarScreen : Screen
    {
        private const double MaxValueTolerance = 0.01;
        protected string PercentageFormat = "{0:f0} %";
        public event EventHandler<ulong> ProgressCancelled;

        private double _progressBarValue;
        public double ProgressBarValue
        {
            get => _progressBarValue;
            set => Set(ref _progressBarValue, value);
        }

        private double _maxValue;
        public double MaxValue
        {
            get => _maxValue;
            set => Set(ref _maxValue, value);
        }

        private bool _isIndeterminate;
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => Set(ref _isIndeterminate, value);
        }

        private string _percentage;
        public string Percentage
        {
            get => _percentage;
            set => Set(ref _percentage, value);
        }

        public virtual void Reset()
        {
            ProgressBarValue = 0;
            IsIndeterminate = true;
            Percentage = Data.Languages.Strings.Preparing;
        }

        protected virtual void UpdateProgress(double progress, double progressTotal)
        {
            IsIndeterminate = false;
            MaxValue = progressTotal;
            // Clamping caps the bar and percentage at the total when progress overshoots it; for
            // example, 120 of 100 shows 100.
            ProgressBarValue = progress > MaxValue ? MaxValue : progress;
            Percentage = string.Format(PercentageFormat, CalculatePercentage(ProgressBarValue));
        }

        protected virtual void OnProgressCancelled(ulong progress) => ProgressCancelled?.Invoke(this, progress);

        protected virtual int CalculatePercentage(double val)
        {
            // A maximum within 0.01 of zero counts as complete and avoids division by zero; for
            // example, 0 of 0 reports 100.
            if (!(Math.Abs(MaxValue) > MaxValueTolerance)) return 100;
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 of 100
            // becomes 2.
            return Convert.ToInt32(val / MaxValue * 100.0);
        }
    }
}
