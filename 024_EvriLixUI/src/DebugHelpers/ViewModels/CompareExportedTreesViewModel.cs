/*
 * Compares two exported-tree JSON texts through the injected comparer and shows each reported
 * difference as a display row. Malformed JSON raises a warning dialog instead.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared;
using EvriLix.Shared.Services.ExportedTreeCompare;
using EvriLix.UI.Core;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class CompareExportedTreesViewModel : BaseViewModel
{
	private readonly IExportedTreeComparer _comparer;

	[ObservableProperty]
	private string _v3Json = string.Empty;

	[ObservableProperty]
	private string _v4Json = string.Empty;

	public ObservableCollection<TreeDiffDisplayItem> Differences { get; } = new();

	public CompareExportedTreesViewModel(IExportedTreeComparer comparer)
	{
		_comparer = comparer;
	}

	[RelayCommand]
	private void Compare()
	{
		try
		{
			var result = _comparer.Compare(V3Json, V4Json);

			// Cleared only after Compare returns, so a JsonException leaves the previous results
			// on screen.
			Differences.Clear();
			foreach (var item in result)
			{
				Differences.Add(ToDisplayItem(item));
			}
		}
		catch (JsonException e)
		{
			// Only JsonException is handled here; any other exception from the comparer propagates
			// out of the command.
			System.Windows.MessageBox.Show(
				e.Message,
				"Invalid JSON",
				System.Windows.MessageBoxButton.OK,
				System.Windows.MessageBoxImage.Warning);
		}
	}

	[SuppressMessage("ReSharper", "HeapView.BoxingAllocation")]
	private static TreeDiffDisplayItem ToDisplayItem(TreeDiffItem item)
	{
		// Any status other than MissingInV4 is labelled "Extra in V4".
		return new TreeDiffDisplayItem(
			item.Path,
			item.Status == TreeDiffStatus.MissingInV4
				? "Missing in V4"
				: "Extra in V4",
			item.NodeId.ToString(),
			item.NodeType.ToString());
	}
}
