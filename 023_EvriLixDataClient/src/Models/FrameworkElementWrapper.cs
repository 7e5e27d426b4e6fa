/*
 * Holds a WPF FrameworkElement in a settable property, offering a null-aware Wrap factory and
 * implicit conversion.
 */
namespace EvriLix.Data.Client.Models
{
    using System.Windows;

    public class FrameworkElementWrapper
    {
        public FrameworkElementWrapper(FrameworkElement element)
        {
            this.Element = element;
        }

        public FrameworkElement Element { get; set; }

        public static FrameworkElementWrapper Wrap(FrameworkElement element)
        {
            return element is not null ? new FrameworkElementWrapper(element) : null;
        }

        /// <summary>
        /// Goes through Wrap, so converting a null element yields a null wrapper rather than one
        /// holding null.
        /// </summary>
        public static implicit operator FrameworkElementWrapper(FrameworkElement element)
        {
            return Wrap(element);
        }
    }
}
