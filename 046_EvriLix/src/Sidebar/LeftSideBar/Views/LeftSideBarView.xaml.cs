/*
 * Code-behind for the sidebar's scroll shadows. After loading, it computes top and bottom shadow
 * offsets from the scroll viewer's height compared with the screen height. It updates them on
 * resize and on vertical scroll. Because these are plain auto-properties, each update raises
 * PropertyChanged by hand so bindings refresh.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EvriLix.Application.Utils;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class LeftSideBarView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Total screen height, read once on load; UpdateShadows divides by it.
        /// </summary>
        private double _screenHeight;

        private const double ShadowValueFactor = 0.1;
        private const float MaxOffsetValue = 1f;

        public float ShadowTopOffset { get; set; }
        public float ShadowBottomOffset { get; set; }

        /// <summary>
        /// Mid-scroll values saved by UpdateShadows; HandleScroll applies them when the view is
        /// neither at the top nor at the bottom.
        /// </summary>
        public float ShadowTopOffsetMidScroll { get; set; }
        public float ShadowBottomOffsetMidScroll { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        public LeftSideBarView()
        {
            InitializeComponent();
            Hooks();
        }

        private void Hooks()
        {
            Loaded += OnLoad;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so the setup runs only once, even though WPF can raise Loaded more than
            // once.
            Loaded -= OnLoad;

            _screenHeight = ScreenSettingsLoader.GetTotalScreenSize().Height;

            LockersScroll.SizeChanged += UpdateShadows;
            LockersScroll.ScrollChanged += HandleScroll;

            // Sets the first offsets at once, before any resize or scroll event arrives.
            UpdateShadows(LockersScroll.RenderSize);
        }

        private void HandleScroll(object sender, ScrollChangedEventArgs e)
        {
            // exclude horizontal scroll
            if (e.VerticalChange == 0)
            {
                return;
            }

            // At the top, only the top offset changes; the bottom keeps its earlier value.
            if (LockersScroll.VerticalOffset == 0)
            {
                ShadowTopOffset = 0;
            }
            else if (LockersScroll.VerticalOffset == LockersScroll.ScrollableHeight)
            {
                // At the bottom, only the bottom offset changes, to 1.
                ShadowBottomOffset = 1;
            }
            else
            {
                ShadowBottomOffset = ShadowBottomOffsetMidScroll;
                ShadowTopOffset = ShadowTopOffsetMidScroll;
            }
            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShadowBottomOffset)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShadowTopOffset)));
        }

        private void UpdateShadows(object sender, SizeChangedEventArgs e)
        {
            UpdateShadows(e.NewSize);
        }

        private void UpdateShadows(Size size)
        {
            // For example, a screen height of 1000 and a control height of 600 give (1000 + 1 -
            // 600) / 1000 * 0.1 = 0.0401.
            var shadowOffset = (float)((_screenHeight + 1 - size.Height) / _screenHeight * ShadowValueFactor);

            // The top offset is 0 at the top of the scroll, and shadowOffset everywhere else.
            ShadowTopOffset = LockersScroll.VerticalOffset != 0 ? shadowOffset : 0f;
            // The bottom offset is 1 at the end of the scroll, and 1 - shadowOffset before it,
            // such as 0.9599 in the example above.
            ShadowBottomOffset = LockersScroll.VerticalOffset != LockersScroll.ScrollableHeight ? 1 - shadowOffset : 1;

            ShadowTopOffsetMidScroll = shadowOffset;
            ShadowBottomOffsetMidScroll = 1 - shadowOffset;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShadowTopOffset)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShadowBottomOffset)));
        }
    }
}
