/*
 * A WPF button that exposes sync progress, locker status and an aggregated-sync flag as dependency
 * properties for its default style, which the static constructor points at a style keyed to this
 * type. ShowSyncing is not stored but read from the current status, so the Type setter raises
 * PropertyChanged for it.
 */
using EvriLix.Data.Enums;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.Cloud
{
	public class LockerSyncButton : Button, INotifyPropertyChanged
	{
		static LockerSyncButton()
		{
			SyncPercentageProperty = DependencyProperty.Register("SyncPercentage", typeof(double), typeof(LockerSyncButton), new PropertyMetadata(0.0));

			TypeProperty =
			DependencyProperty.RegisterAttached(
				"Type",
				typeof(LockerStatusEnum),
				typeof(LockerSyncButton),
				new UIPropertyMetadata(default(LockerStatusEnum)));

			IsAggregatedSyncProperty =
			DependencyProperty.RegisterAttached(
				"IsAggregatedSync",
				typeof(bool),
				typeof(LockerSyncButton),
				new UIPropertyMetadata(false));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(LockerSyncButton), new FrameworkPropertyMetadata(typeof(LockerSyncButton)));
		}

		public double SyncPercentage {
			get { return (double)GetValue(SyncPercentageProperty); }
			set { SetValue(SyncPercentageProperty, value); }
		}

		public LockerStatusEnum Type {
			get { return (LockerStatusEnum)GetValue(TypeProperty); }
			set {
				SetValue(TypeProperty, value);

				// Only assignments through this CLR setter raise the event; bindings, styles and
				// direct SetValue calls on TypeProperty skip it, so ShowSyncing listeners are not
				// told then.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowSyncing)));
			}
		}

		public bool ShowSyncing {
			get {
				// True for Syncing or WaitingForSync, false for every other status, including the
				// unset default.
				return ((LockerStatusEnum)GetValue(TypeProperty) == LockerStatusEnum.Syncing || (LockerStatusEnum)GetValue(TypeProperty) == LockerStatusEnum.WaitingForSync);
			}
		}

		public bool IsAggregatedSync {
			get { return (bool)GetValue(IsAggregatedSyncProperty); }
			set { SetValue(IsAggregatedSyncProperty, value); }
		}

		public static readonly DependencyProperty SyncPercentageProperty;
		public static readonly DependencyProperty TypeProperty;
		public static DependencyProperty IsAggregatedSyncProperty;

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
