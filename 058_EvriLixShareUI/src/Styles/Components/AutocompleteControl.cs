/*
 * Shows a popup list of suggestions under a text box and reports picks through routed events. Once
 * the control has loaded, it copies ItemsSource into ItemsToRender, sorts that copy through its
 * default collection view, and subscribes to the target text box, the enclosing ShareInput, the
 * popup and both collections. Typing re-filters the items by a case-insensitive substring match.
 * Names that already appear as ShareEntryViewModel receivers in TargetItems are hidden, and the
 * popup opens only when something stays visible. While the popup is open, the ShareInput holds
 * subtree mouse capture so that a click outside closes the popup. Changing the list selection, or
 * pressing Return or Space, raises ItemSelected or ItemUnselected.
 */
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Comparators;
using EvriLix.ShareUI.Models;
using EvriLix.UIControls.Events;
using EvriLix.UIControls.Styles.Controls;
using EvriLix.Application.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using TextBox = System.Windows.Controls.TextBox;

namespace EvriLix.ShareUI.Styles.Components
{
  public partial class AutocompleteControl
  {
    #region Dependency properties

    public static readonly RoutedEvent ItemSelectedEvent = EventManager.RegisterRoutedEvent("ItemSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutocompleteControl));
    public event RoutedEventHandler ItemSelected
    {
      add => AddHandler(ItemSelectedEvent, value);
      remove => RemoveHandler(ItemSelectedEvent, value);
    }

    public static readonly RoutedEvent ItemUnselectedEvent = EventManager.RegisterRoutedEvent("ItemUnselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutocompleteControl));
    public event RoutedEventHandler ItemUnselected
    {
      add => AddHandler(ItemUnselectedEvent, value);
      remove => RemoveHandler(ItemUnselectedEvent, value);
    }

    public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(AutocompleteControl), new PropertyMetadata(PlacementMode.Bottom));
    public PlacementMode Placement
    {
      get => (PlacementMode)GetValue(PlacementProperty);
      set => SetValue(PlacementProperty, value);
    }

    public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(AutocompleteControl), new PropertyMetadata(0.0));
    public double HorizontalOffset
    {
      get => (double)GetValue(HorizontalOffsetProperty);
      set => SetValue(HorizontalOffsetProperty, value);
    }

    public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(AutocompleteControl), new PropertyMetadata(0.0));
    public double VerticalOffset
    {
      get => (double)GetValue(VerticalOffsetProperty);
      set => SetValue(VerticalOffsetProperty, value);
    }

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<AutocompleteListItem>), typeof(AutocompleteControl));
    public ObservableCollection<AutocompleteListItem> ItemsSource
    {
      get => (ObservableCollection<AutocompleteListItem>)GetValue(ItemsSourceProperty);
      set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(UIElement), typeof(AutocompleteControl));
    public UIElement Header
    {
      get => (UIElement)GetValue(HeaderProperty);
      set => SetValue(HeaderProperty, value);
    }

    public static readonly DependencyProperty FooterProperty = DependencyProperty.Register("Footer", typeof(UIElement), typeof(AutocompleteControl));
    public UIElement Footer
    {
      get => (UIElement)GetValue(FooterProperty);
      set => SetValue(FooterProperty, value);
    }

    public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(TextBox), typeof(AutocompleteControl));
    public TextBox Target
    {
      get => (TextBox)GetValue(TargetProperty);
      set => SetValue(TargetProperty, value);
    }

    public static readonly DependencyProperty TargetItemsProperty = DependencyProperty.Register("TargetItems", typeof(ItemsControl), typeof(AutocompleteControl));
    public ItemsControl TargetItems
    {
      get => (ItemsControl)GetValue(TargetItemsProperty);
      set => SetValue(TargetItemsProperty, value);
    }

    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutocompleteControl));
    public DataTemplate ItemTemplate
    {
      get => (DataTemplate)GetValue(ItemTemplateProperty);
      set => SetValue(ItemTemplateProperty, value);
    }

    /// <summary>
    /// The metadata default is one collection shared by every instance, so the constructor assigns
    /// each control its own collection. The IsVisible flags set during filtering therefore stay
    /// local to one control.
    /// </summary>
    private static readonly DependencyPropertyKey _itemsToRenderPropertyKey = DependencyProperty.RegisterReadOnly("ItemsToRenderProperty", typeof(ObservableCollection<AutocompleteListItem>), typeof(AutocompleteControl), new PropertyMetadata(new ObservableCollection<AutocompleteListItem>()));
    public static readonly DependencyProperty ItemsToRenderProperty = _itemsToRenderPropertyKey.DependencyProperty;
    public ObservableCollection<AutocompleteListItem> ItemsToRender
    {
      get => (ObservableCollection<AutocompleteListItem>)GetValue(ItemsToRenderProperty);
      protected set => SetValue(_itemsToRenderPropertyKey, value);
    }

    public static readonly DependencyProperty IsFilteredProperty = DependencyProperty.Register("IsFiltered", typeof(bool), typeof(AutocompleteControl));
    public bool IsFiltered
    {
      get => (bool)GetValue(IsFilteredProperty);
      set => SetValue(IsFilteredProperty, value);
    }
    #endregion

    /// <summary>
    /// Assigned in Initialize. HookEvents and the capture methods dereference it, so the control
    /// has to sit inside a ShareInput.
    /// </summary>
    private ShareInput _inputControl;

    public AutocompleteControl()
    {
      InitializeComponent();
      ItemsToRender = new ObservableCollection<AutocompleteListItem>();
      // Setup waits for Loaded because the ancestor lookup needs the control to be in the visual
      // tree.
      Loaded += OnComponentLoaded;
    }

    private void OnComponentLoaded(object sender, RoutedEventArgs e)
    {
      Initialize();
      HookEvents();
      ItemsToRender.Clear();
      // ItemsSource must be set by this point. It is copied rather than shown directly, so
      // visibility flags and sorting apply to ItemsToRender only.
      ItemsToRender.AddRange(ItemsSource);
      SetupListBoxItemsSource();
    }

    private void Target_TextChanged(object sender, TextChangedEventArgs e)
    {
      FilterAutoCompleteItems();
    }

    private void OnControlKeyUp(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        // Return and Space both commit whichever list entry is currently selected. Other keys are
        // ignored.
        case Key.Return:
        case Key.Space:
          SendValueToTextBox();
          break;
      }
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Only single-item changes raise events. In single selection, moving from A to B gives
      // AddedItems [B] and RemovedItems [A], so ItemSelected for B is raised before ItemUnselected
      // for A.
      if (e.AddedItems.Count == 1)
      {
        var selectedListItem = (AutocompleteListItem)e.AddedItems[0];

        RaiseItemSelectedEvent(selectedListItem.Name, selectedListItem.ShareType);
      }

      if (e.RemovedItems.Count == 1)
      {
        var unSelectedListItem = (AutocompleteListItem)e.RemovedItems[0];

        RaiseItemUnselectedEvent(unSelectedListItem.Name);
      }

      // Focus goes back to the text box so that typing can continue after a click in the list.
      Target.Focus();
    }

    private void SendValueToTextBox()
    {
      // SelectedIndex of -1 means nothing is selected, so no event is raised.
      if (ItemsList.SelectedIndex == -1)
      {
        return;
      }

      var selectedListItem = (AutocompleteListItem)ItemsList.SelectedItem;

      RaiseItemSelectedEvent(selectedListItem.Name, selectedListItem.ShareType);

      Target.Focus();
    }

    private void RaiseItemSelectedEvent(string selectedItem, ShareType shareType)
    {
      var args = new AutocompleteItemSelectedArgs(ItemSelectedEvent, selectedItem, shareType);

      RaiseEvent(args);
    }

    private void RaiseItemUnselectedEvent(string selectedItem)
    {
      var args = new AutocompleteItemUnselectedArgs(ItemUnselectedEvent, selectedItem);

      RaiseEvent(args);
    }

    private void Initialize()
    {
      _inputControl = this.FindAncestor<ShareInput>();
      PopupContainer.IsOpen = false;
    }

    private void SetItemsVisibilityState()
    {
      foreach (var item in ItemsToRender)
      {
        // For example, the text "an" keeps "Anna" visible unless a ShareEntryViewModel in
        // TargetItems already has ShareReceiver "Anna". Items that are not ShareEntryViewModel are
        // skipped by OfType.
        item.IsVisible = item.Name.IndexOf(Target.Text, StringComparison.OrdinalIgnoreCase) >= 0
                         && TargetItems.Items.OfType<ShareEntryViewModel>().All(x => x.ShareReceiver != item.Name);
      }
    }

    private void SetupListBoxItemsSource()
    {
      // Sorting is applied to the default view of ItemsToRender with the custom comparer. The
      // ListBox is bound to that view, so the displayed order follows the comparer while the
      // collection itself stays unsorted.
      var itemsViewSource = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemsToRender);
      itemsViewSource.CustomSort = new AutocompleteListItemComparator();

      ItemsList.ItemsSource = itemsViewSource;
    }

    private void HookEvents()
    {
      // Passing true also delivers events already marked handled.
      // PreviewMouseDownOutsideCapturedElement only arrives while _inputControl holds capture,
      // which CaptureInputControl sets when the popup opens.
      _inputControl.AddHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent, new MouseButtonEventHandler(OnInputControlOutsideClick), true);
      _inputControl.LostMouseCapture += OnInputControlLostMouseCapture;
      PopupContainer.Opened += OnPopupContainerOpen;
      PopupContainer.Closed += OnPopupContainerClose;
      Target.TextChanged += Target_TextChanged;
      Target.PreviewMouseDown += Target_OnPreviewMouseDown;
      ItemsSource.CollectionChanged += OnSourceChanged;
      ((System.Collections.Specialized.INotifyCollectionChanged)TargetItems.Items).CollectionChanged += OnTargetCollectionChanged;
    }

    /// <summary>
    /// Giving up capture on close restores normal mouse routing to the rest of the window.
    /// </summary>
    private void OnPopupContainerClose(object sender, EventArgs e)
    {
      ReleaseInputControlCapture();
    }

    /// <summary>
    /// Capture is lost whenever another element takes it. Capture is retaken only when nothing
    /// inside the ShareInput took it, so outside clicks keep closing the popup.
    /// </summary>
    private void OnInputControlLostMouseCapture(object sender, MouseEventArgs e)
    {
      if (!PopupContainer.IsOpen)
      {
        return;
      }

      var senderControl = e.Source as ShareInput;
      // Subtree capture lets descendants take capture themselves. If a descendant now holds it,
      // that element keeps it.
      if (Mouse.Captured != null && senderControl.IsAncestorOf(Mouse.Captured as DependencyObject))
      {
        return;
      }

      // A context menu is not a visual descendant of the ShareInput, so its PlacementTarget is
      // checked instead. A menu opened from inside the input keeps capture.
      if (Mouse.Captured is ContextMenu capturedMenu
          && senderControl.IsAncestorOf(capturedMenu.PlacementTarget))
      {
        return;
      }

      CaptureInputControl();
    }

    private void OnInputControlOutsideClick(object sender, MouseButtonEventArgs e)
    {
      PopupContainer.IsOpen = false;
    }

    private void OnPopupContainerOpen(object sender, EventArgs e)
    {
      CaptureInputControl();
    }

    /// <summary>
    /// Acts only when exactly one ShareEntryViewModel is removed from TargetItems. Its receiver's
    /// list entry is deselected, which raises ItemUnselected through OnSelectionChanged. If a
    /// filter is active, visibility is recomputed so the name can show again.
    /// </summary>
    private void OnTargetCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
      {
        return;
      }

      if (e.OldItems.Count != 1)
      {
        return;
      }

      if (!(e.OldItems[0] is ShareEntryViewModel oldTargetItem))
      {
        return;
      }

      Target.Focus();

      var shareReceiver = oldTargetItem.ShareReceiver;
      var oldItem = ItemsToRender.FirstOrDefault(x => x.Name == shareReceiver);

      if (oldItem == null)
      {
        return;
      }

      // ContainerFromItem yields null when no container has been generated for the item, and in
      // that case the deselection is skipped.
      if (ItemsList.ItemContainerGenerator.ContainerFromItem(oldItem) is ListBoxItem oldContainer)
      {
        oldContainer.IsSelected = false;
      }

      if (IsFiltered)
      {
        SetItemsVisibilityState();
      }
    }

    private void Target_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Clicking in the text box reopens the popup only when at least one item would be shown.
      if (ItemsToRender.Any(i => i.IsVisible))
      {
        PopupContainer.IsOpen = true;
      }
    }

    private void FilterAutoCompleteItems()
    {
      // All items are reset to visible first, so no state from the previous filter survives either
      // branch.
      ItemsToRender.ForEach(x => x.IsVisible = true);

      if (string.IsNullOrWhiteSpace(Target.Text))
      {
        IsFiltered = false;

        PopupContainer.IsOpen = false;
        // With empty or whitespace text, the popup closes and only Group items stay visible. A
        // later mouse-down in the box therefore lists groups only.
        ItemsToRender.ForEach(x => x.IsVisible = x.ShareType == ShareType.Group);

        return;
      }

      IsFiltered = true;

      SetItemsVisibilityState();
      // The popup is open exactly when the filter leaves at least one visible item.
      PopupContainer.IsOpen = ItemsToRender.Any(i => i.IsVisible);

      if (!Target.IsKeyboardFocused)
      {
        Keyboard.Focus(Target);
      }
    }

    /// <summary>
    /// Any change to ItemsSource rebuilds the whole copy. The filter is reapplied only while
    /// active; otherwise the new items keep the IsVisible value they already carry.
    /// </summary>
    private void OnSourceChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      ItemsToRender.Clear();

      ItemsToRender.AddRange(ItemsSource);

      if (IsFiltered)
      {
        FilterAutoCompleteItems();
      }
    }

    private void ReleaseInputControlCapture()
    {
      _inputControl.ReleaseMouseCapture();
    }

    private void CaptureInputControl()
    {
      // SubTree mode routes mouse input to _inputControl and its descendants. A press anywhere
      // else raises PreviewMouseDownOutsideCapturedElement on it.
      Mouse.Capture(_inputControl, CaptureMode.SubTree);
    }
  }
}
