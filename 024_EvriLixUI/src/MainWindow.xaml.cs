/*
 * Main window that docks itself to the bottom-right corner of the primary work area, binds to the
 * injected main data context, and docks again whenever display settings change; closing it flags
 * shutdown and ends the application.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI
{
    using Application = System.Windows.Application;
    public partial class MainWindow : IMainWindowActivityService
    {
        public MainWindow(IMainDataContext mainViewModel)
        {
            InitializeComponent();
            AlignToPosition();

            DataContext = mainViewModel;

            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            AlignToPosition();
        }

        public void AlignToPosition()
        {
            var workArea = SystemParameters.WorkArea;
            // The window's right and bottom edges meet the work area's corner: a 1920x1040 work
            // area and a 400x600 window give Left 1520 and Top 440.
            Left = workArea.Right - Width;
            Top = workArea.Bottom - Height;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            AppLifecycleInformation.IsAppShutdownInProgress = true;
            System.Windows.Application.Current.Shutdown();
        }

        bool IMainWindowActivityService.IsVisible => IsVisible;
    }
}
