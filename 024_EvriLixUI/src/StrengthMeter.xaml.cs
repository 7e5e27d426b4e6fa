/*
 * Drives a segmented password strength bar. The PasswordStrength dependency property becomes a row
 * of Section items whose IsActive flags a view can bind, plus a read-only brush and a localized
 * label. Construction and every change to PasswordStrength run UpdateSections. It lights the
 * leading sections, derives a level from how many are lit, and picks the colour and text from that
 * level. The brush map and the section list must exist before the first run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvriLix.Resources;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI
{
    public partial class StrengthMeter : UserControl
    {
        /// <summary>
        /// Observable flag for one bar segment; PropertyChanged is raised only when IsActive really
        /// changes, so repeated identical assignments cause no binding refresh.
        /// </summary>
        public class Section : INotifyPropertyChanged
        {
            private bool _isActive;

            public bool IsActive
            {
                get => _isActive;
                set
                {
                    if (_isActive != value)
                    {
                        _isActive = value;
                        OnPropertyChanged(nameof(IsActive));
                    }
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Maps each named strength level to a themed brush; a level missing from this map leaves
        /// SectionColor at its previous value.
        /// </summary>
        private readonly Dictionary<PasswordStrength, System.Windows.Media.Brush> _colorMap;

        public StrengthMeter()
        {
            InitializeComponent();

            // Built after InitializeComponent so brushes declared in the control's own XAML are in
            // scope; FindResource throws if a key cannot be found.
            _colorMap = new Dictionary<PasswordStrength, System.Windows.Media.Brush>
            {
                { PasswordStrength.VeryWeak, (System.Windows.Media.Brush)FindResource("SystemAlertBrush") },
                { PasswordStrength.Weak, (System.Windows.Media.Brush)FindResource("SystemWarningBrush") },
                { PasswordStrength.Medium, (System.Windows.Media.Brush)FindResource("SystemInfoBrush") },
                { PasswordStrength.Strong, (System.Windows.Media.Brush)FindResource("SystemSuccessBrush") },
                { PasswordStrength.VeryStrong, (System.Windows.Media.Brush)FindResource("SystemSuccessContrastBrush") }
            };

            // One fewer section than the enum has values.
            var strengthLevels = Enum.GetValues<PasswordStrength>().Length - 1;

            SectionsCollection = new ObservableCollection<Section>(Enumerable.Range(1, strengthLevels).Select(_ => new Section()));

            // Sets the initial state for the default strength, because WPF does not run the change
            // callback for a default value.
            UpdateSections();
        }

        public ObservableCollection<Section> SectionsCollection { get; }

        /// <summary>
        /// Registered with only a change callback, so its default is the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty PasswordStrengthProperty =
            DependencyProperty.Register(
                nameof(PasswordStrength),
                typeof(PasswordStrength),
                typeof(StrengthMeter),
                new PropertyMetadata(OnPasswordStrengthChanged));

        /// <summary>
        /// Written only through the private setter with this key; bindings read
        /// SectionColorProperty.
        /// </summary>
        public static readonly DependencyPropertyKey SectionColorPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(SectionColor),
            typeof(System.Windows.Media.Brush),
            typeof(StrengthMeter),
            new PropertyMetadata());

        public static readonly DependencyProperty SectionColorProperty = SectionColorPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey StrengthLabelPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(StrengthLabel),
            typeof(string),
            typeof(StrengthMeter),
            new PropertyMetadata());

        public static readonly DependencyProperty StrengthLabelProperty = StrengthLabelPropertyKey.DependencyProperty;

        public System.Windows.Media.Brush SectionColor
        {
            get => (System.Windows.Media.Brush)GetValue(SectionColorProperty);
            private set => SetValue(SectionColorPropertyKey, value);
        }

        public string StrengthLabel
        {
            get => (string)GetValue(StrengthLabelProperty);
            private set => SetValue(StrengthLabelPropertyKey, value);
        }

        public PasswordStrength PasswordStrength
        {
            get => (PasswordStrength)GetValue(PasswordStrengthProperty);
            set => SetValue(PasswordStrengthProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so equal assignments do not re-run
        /// UpdateSections.
        /// </summary>
        private static void OnPasswordStrengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (StrengthMeter)d;
            control.UpdateSections();
        }

        private void UpdateSections()
        {
            for (var i = 0; i < SectionsCollection.Count; i++)
            {
                // A section is lit when its index is below the numeric strength: a value of 3
                // lights indices 0, 1 and 2 and clears the rest.
                SectionsCollection[i].IsActive = i < (int)PasswordStrength;
            }

            // Calculate count of active sections and map to color
            var passwordStrength = (PasswordStrength)SectionsCollection.Count(s => s.IsActive);

            // Counting lit sections clamps the level to 0 through Count, so on a five-section bar
            // a value of 9 becomes 5 and a negative value becomes 0 before this lookup.
            if (_colorMap.TryGetValue(passwordStrength, out var color))
            {
                SectionColor = color;
            }

            // Any level without a named case falls back to the generic PasswordStrengthLabel text.
            StrengthLabel = passwordStrength switch
            {
                PasswordStrength.VeryWeak => Translations.VeryWeakPassword,
                PasswordStrength.Weak => Translations.WeakPassword,
                PasswordStrength.Medium => Translations.MediumPassword,
                PasswordStrength.Strong => Translations.StrongPassword,
                PasswordStrength.VeryStrong => Translations.VeryStrongPassword,
                _ => Translations.PasswordStrengthLabel
            };

            // Dynamic password strength announcement for screen readers
            StrengthLabelText.RaiseLiveRegionChanged();
        }
    }
}
