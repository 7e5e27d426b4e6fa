/*
 * Shows password strength as a row of sections lit from the left, with one shared colour and a
 * text label. Setting PasswordStrength runs UpdateSections, and the constructor runs it once.
 * UpdateSections sets each section's IsActive, turns the count of lit sections back into a level,
 * and from that level picks SectionColor and StrengthLabel. Both outputs are read-only dependency
 * properties, so only this control writes them while XAML can bind to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvriLix.UI.Core.Extensions;
using EvriLix.UI.Enums;

namespace EvriLix.UI.UserControls;

public partial class StrengthMeter : UserControl
{
    public static readonly DependencyProperty PasswordStrengthProperty = DependencyProperty.Register(
        nameof (PasswordStrength), typeof (PasswordStrength), typeof (StrengthMeter),
        new PropertyMetadata(new PropertyChangedCallback(OnPasswordStrengthChanged)));

    private readonly Dictionary<PasswordStrength, Brush> _colorMap;

    public static readonly DependencyPropertyKey SectionColorPropertyKey = 
        DependencyProperty.RegisterReadOnly(
            nameof (SectionColor), typeof (Brush), typeof (StrengthMeter), new PropertyMetadata());
    public static readonly DependencyProperty SectionColorProperty = StrengthMeter.SectionColorPropertyKey.DependencyProperty;

    public static readonly DependencyPropertyKey StrengthLabelPropertyKey = 
        DependencyProperty.RegisterReadOnly(
            nameof (StrengthLabel), typeof (string), typeof (StrengthMeter), new PropertyMetadata());
    public static readonly DependencyProperty StrengthLabelProperty = StrengthLabelPropertyKey.DependencyProperty;

    public StrengthMeter()
    {
        this.InitializeComponent();
        // Resources are looked up after InitializeComponent so those declared in the control's
        // XAML are reachable. FindResource throws if a key is missing. None has no entry.
        this._colorMap = new Dictionary<PasswordStrength, Brush>
        {
            { PasswordStrength.VeryWeak, (Brush) this.FindResource((object) "SystemAlertBrush") },
            { PasswordStrength.Weak, (Brush) this.FindResource((object) "SystemWarningBrush") },
            { PasswordStrength.Medium, (Brush) this.FindResource((object) "SystemInfoBrush") },
            { PasswordStrength.Strong, (Brush) this.FindResource((object) "SystemSuccessBrush") },
            { PasswordStrength.VeryStrong, (Brush) this.FindResource((object) "SystemSuccessContrastBrush") }
        };
        // One section per enum value except one; the six members named in this file give five
        // sections.
        var strengthLevels = ((IEnumerable<PasswordStrength>) Enum.GetValues<PasswordStrength>()).Count() - 1;
        this.SectionsCollection = new ObservableCollection<Section>(Enumerable.Range(1, strengthLevels)
            .Select<int, Section>((Func<int, Section>) (_ => new Section())));
        // A PropertyChangedCallback does not run for the default value, so this call gives the
        // initial, unset state its sections, colour and label.
        this.UpdateSections();
    }

    public ObservableCollection<Section> SectionsCollection { get; }

    public Brush SectionColor
    {
        get => (Brush) this.GetValue(StrengthMeter.SectionColorProperty);
        private set => this.SetValue(StrengthMeter.SectionColorPropertyKey, (object) value);
    }

    public string StrengthLabel
    {
        get => (string) this.GetValue(StrengthMeter.StrengthLabelProperty);
        private set => this.SetValue(StrengthMeter.StrengthLabelPropertyKey, (object) value);
    }

    public PasswordStrength PasswordStrength
    {
        get => (PasswordStrength) this.GetValue(StrengthMeter.PasswordStrengthProperty);
        set => this.SetValue(StrengthMeter.PasswordStrengthProperty, (object) value);
    }

    private static void OnPasswordStrengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((StrengthMeter) d).UpdateSections();
    }

    private void UpdateSections()
    {
        // Lights the first N sections, where N is the integer value of PasswordStrength; e.g. 3
        // lights sections 0, 1 and 2.
        for (var index = 0; index < this.SectionsCollection.Count; ++index)
            this.SectionsCollection[index].IsActive = index < (int) this.PasswordStrength;
        // The level comes from the lit count rather than from PasswordStrength directly. A value
        // above the section count is therefore capped at that count, and a negative one becomes 0.
        var level = (PasswordStrength) this.SectionsCollection.Count<Section>((Func<Section, bool>) (s => s.IsActive));
        // With no brush for the level, such as None, SectionColor keeps whatever it held before.
        if (this._colorMap.TryGetValue(level, out var brush))
            this.SectionColor = brush;
        string label;
        switch (level)
        {
            case PasswordStrength.None:
                label = EvriLix.Resources.LanguageTranslations.Translations.PasswordStrengthLabel;
                break;
            case PasswordStrength.VeryWeak:
                label = EvriLix.Resources.LanguageTranslations.Translations.VeryWeakPassword;
                break;
            case PasswordStrength.Weak:
                label = EvriLix.Resources.LanguageTranslations.Translations.WeakPassword;
                break;
            case PasswordStrength.Medium:
                label = EvriLix.Resources.LanguageTranslations.Translations.MediumPassword;
                break;
            case PasswordStrength.Strong:
                label = EvriLix.Resources.LanguageTranslations.Translations.StrongPassword;
                break;
            // Covers VeryStrong and any level not listed above.
            default:
                label = EvriLix.Resources.LanguageTranslations.Translations.VeryStrongPassword;
                break;
        }
        this.StrengthLabel = label;
        // This runs on every update, even when the label text is unchanged.
        this.StrengthLabelText.RaiseLiveRegionChanged();
    }

    /// <summary>
    /// Bindable state for one section; the collection holds a fixed number of these, and only their
    /// IsActive flags change.
    /// </summary>
    public class Section : INotifyPropertyChanged
    {
        private bool _isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsActive
        {
            get => this._isActive;
            set
            {
                // Unchanged values are skipped, so re-running UpdateSections raises events only
                // for sections whose state flips.
                if (this._isActive == value)
                    return;
                this._isActive = value;
                this.OnPropertyChanged(nameof (IsActive));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged == null)
                return;
            propertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
