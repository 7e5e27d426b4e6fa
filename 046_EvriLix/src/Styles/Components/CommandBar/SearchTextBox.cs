/*
 * A text box that raises the Click of a close button inside its template as its own
 * CloseButtonClick event. This lets a parent react to closing the search box without reaching into
 * the template.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.Styles.Components.General;

namespace EvriLix.Styles.Components.CommandBar
{
    public class SearchTextBox: TextBoxExtended
    {
        public event RoutedEventHandler CloseButtonClick;

        static SearchTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        /// <summary>
        /// The template must contain a ButtonExtended named "SearchBoxCloseButton". Its Click is
        /// subscribed each time a template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            (Template.FindName("SearchBoxCloseButton", this) as ButtonExtended).Click += CloseButton_Click;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the close button as sender, together with its event args. With no
            // subscribers, nothing happens.
            CloseButtonClick?.Invoke(sender, e);
        }
    }
}
