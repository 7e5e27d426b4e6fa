/*
 * Builds a fixed set of debug delay points, one DelayPointItem per DebugDelayPoint with a
 * category, display name and description, and exposes them both as a flat collection and as a view
 * grouped by category. Each item is indexed by its point so that events from the delay service's
 * DelayEvents stream, moved onto the dispatcher, reach the matching item. The construction order
 * matters: the service field must be set before items are built, and the lookup must be filled
 * before the subscription starts. ClearAll clears the service and then puts every slider back to
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI.DebugHelpers.ViewModels
{
    public partial class DelayOperationsViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared with every item through Create and called directly by ClearAll.
        /// </summary>
        private readonly IDebugDelayService _delayService;
        /// <summary>
        /// Holds the handle returned by Subscribe on the delay events stream; disposing it would
        /// stop events from reaching the items.
        /// </summary>
        private readonly IDisposable _eventSubscription;

        /// <summary>
        /// Lets OnDelayEvent find the item for an event's point without scanning DelayPoints; it is
        /// filled once in the constructor and never changed afterwards.
        /// </summary>
        private readonly Dictionary<DebugDelayPoint, DelayPointItem> _pointLookup = new();

        public DelayOperationsViewModel(
            IDebugDelayService delayService,
            ITimeProvidersSource timeProvidersSource)
        {
            // Must be assigned before BuildDelayPoints runs, because Create passes this field into
            // every DelayPointItem.
            _delayService = delayService;

            // Items are built before the lookup and the subscription so that no event can arrive
            // while the lookup is still empty.
            DelayPoints = new ObservableCollection<DelayPointItem>(BuildDelayPoints(timeProvidersSource));
            foreach (var point in DelayPoints)
            {
                // The indexer is used instead of Add, so a repeated point would replace the
                // earlier entry rather than throw, and only the later item would get events.
                _pointLookup[point.Point] = point;
            }

            var view = CollectionViewSource.GetDefaultView(DelayPoints);
            // Grouping uses the Category string exactly as written, so two items go into the same
            // group only when their category strings match character for character.
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DelayPointItem.Category)));
            // This view sits over the same DelayPoints collection, so adding or removing items
            // there also changes the grouped view.
            GroupedDelayPoints = view;

            // ObserveOn moves each event onto the dispatcher, so OnDelayEvent and the item updates
            // it triggers run on the UI thread even when the event is raised elsewhere.
            _eventSubscription = delayService.DelayEvents
                .ObserveOn(timeProvidersSource.Dispatcher)
                .Subscribe(OnDelayEvent);
        }

        public ObservableCollection<DelayPointItem> DelayPoints { get; }

        public ICollectionView GroupedDelayPoints { get; }

        /// <summary>
        /// Events for a point that has no item in the lookup are dropped without error; for
        /// example, a point not listed in BuildDelayPoints produces no UI update.
        /// </summary>
        private void OnDelayEvent(DebugDelayEvent evt)
        {
            if (_pointLookup.TryGetValue(evt.Point, out var item))
            {
                item.HandleDelayEvent(evt);
            }
        }

        /// <summary>
        /// The CommunityToolkit source generator turns this method into a ClearAllCommand property
        /// on the partial class, which the view can bind to.
        /// </summary>
        [RelayCommand]
        private void ClearAll()
        {
            // The service state is cleared first, and the sliders are reset afterwards.
            _delayService.ClearAll();

            // Reset all sliders to 0 so the UI reflects the cleared state
            foreach (var point in DelayPoints)
            {
                // Runs on every item, including ones whose slider is already at zero.
                point.SliderValue = 0;
            }
        }

        /// <summary>
        /// Returns 20 items spread over 8 categories; only the points listed here get a slider in
        /// the UI.
        /// </summary>
        private List<DelayPointItem> BuildDelayPoints(ITimeProvidersSource timeProvidersSource)
        {
            // A collection expression builds the List, and its order is the order of DelayPoints
            // that the view shows.
            return
            [
                Create(DebugDelayPoint.BeforeRegisteringNewFile,
                    category: "Uploading & Updating",
                    displayName: "Before registering new file",
                    description: "Delay before the app tells the server about a new file. Try editing/deleting the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeRegisteringFileChanges,
                    category: "Uploading & Updating",
                    displayName: "Before registering file changes",
                    description: "Delay before the app tells the server about changes to an existing file. Try editing the file again during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeUploadingFileContent,
                    category: "Uploading & Updating",
                    displayName: "Before uploading file content",
                    description: "Delay before the actual file data starts streaming to the server. Try modifying or locking the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.AfterUploadBeforeLocalMark,
                    category: "Uploading & Updating",
                    displayName: "After upload, before local sync mark",
                    description: "File content is already on the server, but the local file hasn't been marked as synced yet. Try editing the file during this delay to test if edits are preserved.",
                    timeProvidersSource),

                Create(DebugDelayPoint.AfterUpdateBeforeLocalMark,
                    category: "Uploading & Updating",
                    displayName: "After update, before local sync mark",
                    description: "Updated content is on the server, but the local file hasn't been marked as synced yet. Try editing the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeDownloadingFileContent,
                    category: "Downloading",
                    displayName: "Before downloading file content",
                    description: "Delay before file data starts downloading from the server. Try deleting or renaming the placeholder during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeServerSideDelete,
                    category: "Deleting",
                    displayName: "Before server-side delete",
                    description: "Delay before the app tells the server to delete a file. Try re-creating the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeCreatingLocalPlaceholder,
                    category: "Syncing local ↔ remote",
                    displayName: "Before creating local placeholder",
                    description: "Delay before a new placeholder file appears locally for a remote file. Try creating a file with the same name during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeUpdatingLocalPlaceholder,
                    category: "Syncing local ↔ remote",
                    displayName: "Before updating local placeholder",
                    description: "Delay before updating a local placeholder with new remote metadata. Try editing the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeConvertingToPlaceholder,
                    category: "Syncing local ↔ remote",
                    displayName: "Before converting file to placeholder",
                    description: "Delay before an existing local file gets converted into a cloud-synced placeholder. Try editing the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforePlaceholderLinkedAfterLinking,
                    category: "Syncing local ↔ remote",
                    displayName: "After linking placeholder to server",
                    description: "Delay after a placeholder has been linked to its server-side node. Try deleting the placeholder during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeConflictCopyCreation,
                    category: "Syncing local ↔ remote",
                    displayName: "During conflict copy creation",
                    description: "Delay between removing sync identity from a conflicting file and renaming it to a conflict copy. Try opening the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeV3V4MigrationRemote,
                    category: "V3→V4 Migration",
                    displayName: "Before remote migration",
                    description: "Delay before the server-side migration starts. The sync root is ACL-locked during this time.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeV3V4MigrationFileConversion,
                    category: "V3→V4 Migration",
                    displayName: "Before converting each file",
                    description: "Delay before each file is converted from V3 to V4 format. Try modifying files in the sync root during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeV3V4MigrationLink,
                    category: "V3→V4 Migration",
                    displayName: "Before linking file to server",
                    description: "Delay before telling the server that a converted file exists locally. Try deleting the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeV3V4MigrationSyncCheck,
                    category: "V3→V4 Migration",
                    displayName: "Before sync check",
                    description: "Delay before evaluating whether a converted file can be marked as synced. Try editing the file during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeProcessingScanItem,
                    category: "Scanning",
                    displayName: "Before processing each scanned item",
                    description: "Delay before each file/folder is processed during a directory scan. Try adding, deleting, or renaming files while the scan is slowed down.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeRemoteChangeProcessing,
                    category: "Remote journal notifications",
                    displayName: "Before processing remote change",
                    description: "Delay before the sync engine processes a remote journal change notification (e.g. collaborator edit). Try making local changes to the same file during this delay to test conflict detection.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeOperationCleanup,
                    category: "Internal sync engine timing",
                    displayName: "Before operation cleanup",
                    description: "Delay before the sync engine marks an operation as finished. A second operation for the same file could arrive during this delay.",
                    timeProvidersSource),

                Create(DebugDelayPoint.BeforeFileChangesProcessing,
                    category: "Internal sync engine timing",
                    displayName: "Before processing file changes",
                    description: "Delay before the sync engine processes a batch of detected file system changes. Try making more changes during this delay to test batching.",
                    timeProvidersSource),
            ];
        }

        /// <summary>
        /// This is an instance method rather than a static one because it reads _delayService,
        /// which gives every item the same service as this view model.
        /// </summary>
        private DelayPointItem Create(
            DebugDelayPoint point,
            string category,
            string displayName,
            string description,
            ITimeProvidersSource timeProvidersSource)
        {
            // The item receives both the shared service and the time providers source, so any
            // per-item timing or service calls go through these same instances.
            return new DelayPointItem(_delayService, point, category, displayName, description, timeProvidersSource);
        }
    }
}
