/*
 * UserControl code-behind; its constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.UserAccess.ViewModels;

namespace EvriLix.UserAccess.Views {
    public partial class AccessListView : UserControl {
        public AccessListView() {
            InitializeComponent();
        }
    }
}
