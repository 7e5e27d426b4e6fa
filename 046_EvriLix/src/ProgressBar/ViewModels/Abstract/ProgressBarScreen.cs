/*
 * Base view model for progress dialogs, holding the bar value, its maximum, an indeterminate flag
 * and a percentage label, each raising change notifications through Set. Subclasses call Reset to
 * show a preparing state, UpdateProgress to report work done, and OnProgressCancelled to raise
 * ProgressCancelled with the amount reached.
 */
using System;
using System.Windows.Forms;
using EvriLix.Data.Languages;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;
using Screen = Caliburn.Micro.Screen;

namespace EvriLix.ProgressBar.ViewModels.Abstract
{
    public abstract class ProgressBarScreen : ModalDialogScreen
    {
        /// <summary>
        /// A maximum within this distance of zero is treated as zero, so CalculatePercentage never
        /// divides by it.
        /// </summary>
        const double MaxValueTolerance = 0.01d;

        public event EventHandler<ulong> ProgressCancelled;

        protected string PercentageFormat = "{0:f0} %";
        private double _progressBarValue;
        private double _maxValue;
        private string _percentage;
        private bool _isIndeterminate;

        public ProgressBarScreen(IDialogService dialogService) : base(dialogService)
        { }

        public double ProgressBarValue
        {
            get => _progressBarValue;
            set => Set(ref _progressBarValue, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => Set(ref _maxValue, value);
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => Set(ref _isIndeterminate, value);
        }

        public string Percentage
        {
            get => _percentage;
            set => Set(ref _percentage, value);
        }

        public virtual void Reset()
        {
            ProgressBarValue = 0;
            IsIndeterminate = true;
            Percentage = Strings.Preparing;
        }

        protected virtual void UpdateProgress(double progress, double progressTotal)
        {
            IsIndeterminate = false;
            MaxValue = progressTotal;
            // Overshoot is clamped: progress 150 of a total of 100 shows a value of 100 and a
            // label of "100 %".
            ProgressBarValue = progress > MaxValue ? MaxValue : progress;
            Percentage = string.Format(PercentageFormat, CalculatePercentage(ProgressBarValue));
        }

        protected virtual void OnProgressCancelled(ulong progress)
        {
            ProgressCancelled?.Invoke(this, progress);
        }

        protected virtual int CalculatePercentage(double val)
        {
            // Convert.ToInt32 rounds to nearest, so 1 of 3 gives 33.3 and shows 33; a total of 0
            // shows 100.
            return Math.Abs(MaxValue) > MaxValueTolerance
                   ? Convert.ToInt32(val / MaxValue * 100.0d)
                   : 100;
        }
    }
}
