/*
 * A user control that holds a star rating from 0 to 5, a spacing value and an invalid-input flag.
 * StarClickedCommand passes a clicked element to StarClicked, which parses that element's Tag and
 * writes the number to StarRating. Every write to StarRating goes through CoerceStarRating, which
 * clamps it into the range set by MinStarRating and MaxStarRating.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UIControls.Styles.Typography.Controls;

namespace EvriLix.Styles.Components.General
{
    /// <summary>
    /// Interaction logic for StarRatingSelector.xaml
    /// </summary>
    public partial class StarRatingSelector : UserControl
    {
        /// <summary>
        /// Because the options include AffectsMeasure and AffectsArrange, changing the spacing
        /// makes WPF measure and lay out the control again. The default is 10.
        /// </summary>
        public static readonly DependencyProperty ComponentSpacingProperty = DependencyProperty.Register(
            "ComponentSpacing",
            typeof(double),
            typeof(StarRatingSelector),
            new FrameworkPropertyMetadata(DefaultComponentSpacing, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// The default is 3. CoerceStarRating runs on each write, so the stored value is always
        /// within 0 to 5.
        /// </summary>
        public static readonly DependencyProperty StarRatingProperty = DependencyProperty.Register(
            "StarRating",
            typeof(int),
            typeof(StarRatingSelector),
            new FrameworkPropertyMetadata(DefaultStarRating, FrameworkPropertyMetadataOptions.AffectsRender, OnStarRatingChanged, CoerceStarRating));

        /// <summary>
        /// AffectsRender makes the control redraw when the flag changes. The default is false.
        /// </summary>
        public static readonly DependencyProperty InvalidInputProperty = DependencyProperty.Register(
            "InvalidInput",
            typeof(bool),
            typeof(StarRatingSelector),
            new FrameworkPropertyMetadata(DefaultInvalidInputState, FrameworkPropertyMetadataOptions.AffectsRender));

        protected const bool DefaultInvalidInputState = false;
        protected const double DefaultComponentSpacing = 10.0;
        protected const int DefaultStarRating = 3;
        /// <summary>
        /// These two bounds are the only limits CoerceStarRating applies.
        /// </summary>
        protected const int MinStarRating = 0;
        protected const int MaxStarRating = 5;

        public StarRatingSelector()
        {
            InitializeComponent();

            // The command is created once per instance. The property has only a getter, so
            // bindings always see this same command.
            StarClickedCommand = new RelayCommand<object>(StarClicked);
        }

        /// <summary>
        /// Gets or sets the spacing between the stars
        /// </summary>
        public double ComponentSpacing
        {
            get { return (double)GetValue(ComponentSpacingProperty); }
            set { SetValue(ComponentSpacingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the star rating value
        /// </summary>
        public int StarRating
        {
            get { return (int)GetValue(StarRatingProperty); }
            set { SetValue(StarRatingProperty, value); }
        }

        private static void OnStarRatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clamps the incoming value into the MinStarRating to MaxStarRating range. For example, 7
        /// becomes 5, -2 becomes 0, and 4 stays 4.
        /// </summary>
        private static object CoerceStarRating(DependencyObject d, object value)
        {
            var checkedValue = (int)value;
            if (checkedValue < MinStarRating)
                checkedValue = MinStarRating;

            if (checkedValue > MaxStarRating)
                checkedValue = MaxStarRating;

            return checkedValue;
        }

        /// <summary>
        /// Gets or sets a boolean whether the user have clicked on the element incorrectly
        /// </summary>
        public bool InvalidInput
        {
            get { return (bool)GetValue(InvalidInputProperty); }
            set { SetValue(InvalidInputProperty, value); }
        }

        public RelayCommand<object> StarClickedCommand { get; }

        /// <summary>
        /// Any parameter that is not a RegularSmall is ignored.
        /// </summary>
        public void StarClicked(object sender)
        {
            if (!(sender is RegularSmall star))
                return;

            // The Tag is read through its text. A Tag of "4" sets the rating to 4. A Tag of "9"
            // parses, but coercion stores 5. A Tag that is not a number leaves the rating
            // unchanged.
            if (!int.TryParse(star.Tag.ToString(), out int newValue))
                return;

            StarRating = newValue;
        }
    }
}
