/*
 * Dialog window that puts keyboard focus on the Copy control once its content has first rendered.
 */
using System;
using EvriLix.UIControls.Windows;

namespace EvriLix.FileExplorer.Views
{
    public partial class CopyOrMoveAlertView : DialogWindow
    {
        public CopyOrMoveAlertView()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            Copy.Focus();
        }
    }
}
