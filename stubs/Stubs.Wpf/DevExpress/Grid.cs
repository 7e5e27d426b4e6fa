// Stand-in for DevExpress WPF's grid (DevExpress.Xpf.Grid; a commercial library that no registry serves): a grid
// whose view shows its items as cards (GridCard, each with a CardData as DataContext), written from its callers.
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Data;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Grid
{
    /// <summary>Shows its items through its View; the selection is the view's.</summary>
    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(GridControl));

        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register(nameof(View), typeof(DataViewBase), typeof(GridControl), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(GridControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataViewBase View
        {
            get => (DataViewBase)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        public IList SelectedItems => View?.SelectedItems ?? new ArrayList();

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            if (e.OldValue is DataViewBase oldView)
                BindingOperations.ClearBinding(oldView, ItemsControl.ItemsSourceProperty);
            grid.Content = e.NewValue;
            if (e.NewValue is DataViewBase view)
                view.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = grid });
        }
    }

    /// <summary>A grid's view: a list with multiple selection, each item in a GridCard.</summary>
    public abstract class DataViewBase : ListBox
    {
        public static readonly DependencyProperty ShowSelectionRectangleProperty =
            DependencyProperty.Register(nameof(ShowSelectionRectangle), typeof(bool), typeof(DataViewBase));

        protected DataViewBase()
        {
            SelectionMode = SelectionMode.Extended;
        }

        public bool ShowSelectionRectangle
        {
            get => (bool)GetValue(ShowSelectionRectangleProperty);
            set => SetValue(ShowSelectionRectangleProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridCard();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is GridCard;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var card = (GridCard)element;
            if (card.DataContext is CardData data)
                data.Row = item;
            else
                card.DataContext = new CardData { Row = item };
        }
    }

    /// <summary>Lays the cards out in rows that wrap.</summary>
    public class CardView : DataViewBase
    {
        public CardView()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }
    }

    /// <summary>The element that shows one card.</summary>
    public class GridCard : ListBoxItem
    {
    }

    /// <summary>A card's DataContext: Row is the item it shows (a reused card gets another Row).</summary>
    public class CardData : INotifyPropertyChanged
    {
        private object _row;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Row
        {
            get => _row;
            set
            {
                if (Equals(_row, value))
                    return;
                _row = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
