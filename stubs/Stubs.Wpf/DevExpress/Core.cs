// Stand-in for DevExpress WPF's core (DevExpress.Xpf.Core; a commercial library that no registry serves): the
// collection with batched updates, the automation-events switch, the record drag-and-drop event arguments and the
// visual-tree helpers its callers use.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    /// <summary>Between BeginUpdate and EndUpdate the changes raise nothing; EndUpdate raises one reset.</summary>
    public class ObservableCollectionCore<T> : ObservableCollection<T>
    {
        private int _updateLevel;
        private bool _changedDuringUpdate;

        public void BeginUpdate() => _updateLevel++;

        public void EndUpdate()
        {
            if (_updateLevel == 0 || --_updateLevel > 0 || !_changedDuringUpdate)
                return;
            _changedDuringUpdate = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> items)
        {
            BeginUpdate();
            try
            {
                foreach (var item in items)
                    Add(item);
            }
            finally
            {
                EndUpdate();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_updateLevel > 0)
            {
                _changedDuringUpdate = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_updateLevel > 0)
                return;
            base.OnPropertyChanged(e);
        }
    }

    /// <summary>
    /// Whether automation events are cleared when no automation client listens. Nothing here raises them, so
    /// the switch is only kept.
    /// </summary>
    public static class ClearAutomationEventsHelper
    {
        public static bool IsEnabled { get; set; } = true;
    }

    /// <summary>Where a dragged record goes relative to the record it is dropped on.</summary>
    public enum DropPosition
    {
        Append
    }

    /// <summary>A record drag starts: AllowedEffects are the effects the drag offers.</summary>
    public class StartRecordDragEventArgs : RoutedEventArgs
    {
        public DragDropEffects AllowedEffects { get; set; }
    }

    /// <summary>A dragged record is over another: DropPosition is where it would go.</summary>
    public class DragRecordOverEventArgs : RoutedEventArgs
    {
        public DropPosition DropPosition { get; set; }
    }

    /// <summary>A dragged record is dropped.</summary>
    public class DropRecordEventArgs : RoutedEventArgs
    {
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>The nearest visual (or else logical) parent of type T, the element itself excluded.</summary>
        public static T FindElementByTypeInParents<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var current = GetParent(element); current != null; current = GetParent(current))
            {
                if (current is T found)
                    return found;
            }
            return null;
        }

        public static void SetZIndex(this UIElement element, int zIndex) => Panel.SetZIndex(element, zIndex);

        internal static DependencyObject GetParent(DependencyObject element) =>
            element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
    }
}
