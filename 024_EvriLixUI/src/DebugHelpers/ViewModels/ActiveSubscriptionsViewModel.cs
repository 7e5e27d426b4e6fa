/*
 * Lists the subscriptions that R3's ObservableTracker reports as active. It takes a snapshot when
 * constructed and takes a new one each time the Refresh command runs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Core;
using ObservableCollections;
using R3;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class ActiveSubscriptionsViewModel : BaseViewModel
{
	private readonly ObservableList<TrackingState> _subscriptions = new ObservableList<TrackingState>();

	public ActiveSubscriptionsViewModel()
	{
		Refresh();
	}

	[RelayCommand]
	public void Refresh()
	{
		_subscriptions.Clear();

		var subscriptions = new List<TrackingState>();
		ObservableTracker.ForEachActiveTask(state =>
		{
			subscriptions.Add(state);
		});

		// Adds the whole snapshot in one range call after the tracker callback has finished,
		// instead of adding each item inside the callback.
		_subscriptions.AddRange(subscriptions);
	}

    public INotifyCollectionChangedSynchronizedViewList<TrackingState> Subscriptions => _subscriptions.ToNotifyCollectionChangedSlim();
}
