/*
 * Immutable node in a local file tree, built bottom-up: the constructor takes children that are
 * already built, and directory status is read from the entry's attributes on every access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvriLix.Shared.Data;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public sealed class LocalTreeItemViewModel
{
    internal LocalTreeItemViewModel(FileSystemEntry entry, string fullPath, IEnumerable<LocalTreeItemViewModel> children,
        Exception? exception = null)
    {
        this.Entry = entry;
        this.FullPath = fullPath;
        this.Name = entry.Name;
        // Children are copied into a new collection once, so later changes to the passed sequence
        // do not reach this node.
        this.Children = new ObservableCollection<LocalTreeItemViewModel>(children);
        this.Failure = exception;
    }

    public string Name { get; }
    public string FullPath { get; }
    public FileSystemEntry Entry { get; }
    public ObservableCollection<LocalTreeItemViewModel> Children { get; }
    public bool IsDirectory => this.Entry.Attributes.HasFlag(FileAttributesEx.Directory);
    public Exception? Failure { get; }
}
