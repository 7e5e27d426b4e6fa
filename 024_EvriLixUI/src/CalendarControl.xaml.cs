/*
 * Hosts a date picker whose day grid and month and year dropdowns are driven by a private
 * CalendarViewModel. External changes to SelectedDate are pushed into that view model. A day
 * picked inside the grid is written back to SelectedDate only when Apply is clicked. Both Apply
 * and Cancel then run CloseCommand if one is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.UI;
/// <summary>
/// Interaction logic for CalendarControl.xaml
/// </summary>
public partial class CalendarControl : UserControl
{
    /// <summary>
    /// BindsTwoWayByDefault lets outside bindings receive the applied date without declaring
    /// Mode=TwoWay. The callback copies every incoming value into the view model.
    /// </summary>
    public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(nameof(SelectedDate), typeof(DateTime?), typeof(CalendarControl), new FrameworkPropertyMetadata(defaultValue: null, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        propertyChangedCallback: OnSelectedDateChanged));

    public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(CalendarControl), new PropertyMetadata(null));

    private readonly CalendarViewModel _viewModel;

    public CalendarControl()
    {
        InitializeComponent();
        _viewModel = new CalendarViewModel();
        // The view model is set on MainBorder and not on the control itself, so the control keeps
        // the DataContext it inherits from its parent for outside bindings.
        MainBorder.DataContext = _viewModel;
    }

    public DateTime? SelectedDate
    {
        get => (DateTime?)GetValue(SelectedDateProperty);
        set => SetValue(SelectedDateProperty, value);
    }

    private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null new value fails the pattern and is ignored, so the view model keeps its previous
        // selection.
        if (d is CalendarControl control && e.NewValue is DateTime date)
        {
            control._viewModel.SelectedDate = date;
        }
    }

    public ICommand? CloseCommand
    {
        get => (ICommand?)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    private void OnApplyClick(object sender, RoutedEventArgs e)
    {
        // The view model's date is non-nullable and starts at default, so Apply with nothing
        // picked leaves the bound value unchanged.
        if (_viewModel.SelectedDate != default)
        {
            SelectedDate = _viewModel.SelectedDate;
        }
        CloseCommand?.Execute(null);
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        CloseCommand?.Execute(null);
    }
}
