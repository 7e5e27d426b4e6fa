/*
 * Wraps a private CalendarViewModel in a user control and exposes the chosen date as SelectedDate.
 * Outside changes to SelectedDate are pushed into the view model. The picked date is copied back
 * only on Apply. Apply and Cancel both then run CloseCommand, so the host decides how to close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriLix.UI.UserControls.Calendar.ViewModels;

namespace EvriLix.UI.UserControls.Calendar;

public partial class CalendarControl : UserControl
{
    /// <summary>
    /// Binds two-way by default, so the date written on Apply reaches the bound source without an
    /// explicit binding mode.
    /// </summary>
    public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
        nameof (SelectedDate), typeof (DateTime?), typeof (CalendarControl),
        (PropertyMetadata) new FrameworkPropertyMetadata((object) null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedDateChanged)));

    public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
        nameof (CloseCommand), typeof (ICommand), typeof (CalendarControl), new PropertyMetadata((PropertyChangedCallback) null));

    private readonly CalendarViewModel _viewModel;

    public CalendarControl()
    {
        this.InitializeComponent();
        this._viewModel = new CalendarViewModel();
        // Only MainBorder gets the view model, so the control itself keeps the DataContext it
        // inherits from the host for its own bindings.
        this.MainBorder.DataContext = (object) this._viewModel;
    }

    public DateTime? SelectedDate
    {
        get => (DateTime?) this.GetValue(CalendarControl.SelectedDateProperty);
        set => this.SetValue(CalendarControl.SelectedDateProperty, (object) value);
    }

    private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Null is ignored, so clearing SelectedDate from outside leaves the earlier selection in
        // the view model.
        if (!(d is CalendarControl calendarControl) || e.NewValue == null)
            return;
        calendarControl._viewModel.SelectedDate = (DateTime) e.NewValue;
    }

    public ICommand CloseCommand
    {
        get => (ICommand) this.GetValue(CalendarControl.CloseCommandProperty);
        set => this.SetValue(CalendarControl.CloseCommandProperty, (object) value);
    }

    private void OnApplyClick(object sender, RoutedEventArgs e)
    {
        // default(DateTime) means nothing was picked, so Apply then leaves SelectedDate as it was.
        if (this._viewModel.SelectedDate != default (DateTime))
            this.SelectedDate = new DateTime?(this._viewModel.SelectedDate);
        this.CloseCommand?.Execute((object) null);
    }

    private void OnCancelClick(object sender, RoutedEventArgs e) => this.CloseCommand?.Execute((object) null);
}
