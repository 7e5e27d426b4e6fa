/*
 * Wraps one operation's info as a WPF-bindable view model. FromOperation maps the operation's
 * reactive streams into read-only bindable properties, picks a frozen brush per status, and
 * formats input and data through ObjectFormatter. Child view models sit in an observable list
 * whose synchronized view drives tree binding, and other code fills it with AddChild, RemoveChild
 * and ParentVm. Equality rests on OperationId alone. DumpAll writes the tree as indented text, and
 * Dispose releases the bindable properties and the child view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using ObservableCollections;
using R3;

namespace EvriLix.UI.DebugHelpers.Models;

public class OperationViewModel : IDisposable, IEquatable<OperationViewModel>
{
    /// <summary>
    /// Backing store that Children mirrors; changes here flow to WPF through the synchronized view.
    /// </summary>
    private readonly ObservableCollections.ObservableList<OperationViewModel> _childrenList = new();

    // Frozen SolidColorBrush singletons shared across all instances.
    private static readonly SolidColorBrush _waitingBrush = new(Colors.Orange);
    private static readonly SolidColorBrush _runningBrush = new(Colors.Blue);
    private static readonly SolidColorBrush _successBrush = new(Colors.Green);
    private static readonly SolidColorBrush _failedBrush = new(Colors.Red);
    private static readonly SolidColorBrush _cancelledBrush = new(Colors.Gray);
    private static readonly SolidColorBrush _abortedBrush = new(Colors.Goldenrod);
    private static readonly SolidColorBrush _defaultBrush = new(Colors.Orange);

    /// <summary>
    /// Frozen brushes are read-only, so one instance can be shared by every view model and used
    /// from any thread.
    /// </summary>
    static OperationViewModel()
    {
        _waitingBrush.Freeze();
        _runningBrush.Freeze();
        _successBrush.Freeze();
        _failedBrush.Freeze();
        _cancelledBrush.Freeze();
        _abortedBrush.Freeze();
        _defaultBrush.Freeze();
    }

    /// <summary>
    /// Private, so instances come only from FromOperation, which fills every required property.
    /// </summary>
    private OperationViewModel()
    {
        Children = _childrenList.ToWpfNotifyCollectionChanged();
    }

    public required Guid OperationId { get; init; }
    public required IReadOnlyBindableReactiveProperty<string> DisplayName { get; init; }
    public required string OperationType { get; init; }
    public required DateTimeOffset StartTime { get; init; }
    public required Guid? ParentOperationId { get; init; }
    public required IReadOnlyBindableReactiveProperty<string> Status { get; init; }
    public required IReadOnlyBindableReactiveProperty<Brush> StatusBrush { get; init; }
    public required IReadOnlyBindableReactiveProperty<string> ElapsedTime { get; init; }
    public required IReadOnlyBindableReactiveProperty<string> Logs { get; init; }
    public required IReadOnlyBindableReactiveProperty<string> OperationData { get; init; }
    public required string FormattedInput { get; init; }

    // Automatically synchronized view list - this is what WPF binds to
    public INotifyCollectionChangedSynchronizedViewList<OperationViewModel> Children { get; }
    /// <summary>
    /// Not assigned anywhere in this class.
    /// </summary>
    internal OperationViewModel? ParentVm { get; set; }

    internal void AddChild(OperationViewModel child)
    {
        _childrenList.Add(child);
    }

    internal bool RemoveChild(OperationViewModel child)
    {
        return _childrenList.Remove(child);
    }

    internal IReadOnlyList<OperationViewModel> ChildrenList => _childrenList;

    /// <summary>
    /// Any status outside the listed six falls back to the default brush.
    /// </summary>
    private static System.Windows.Media.Brush ToStatusBrush(OperationStatus status)
    {
        return status switch
            {
                OperationStatus.Waiting   => _waitingBrush,
                OperationStatus.Running   => _runningBrush,
                OperationStatus.Successful  => _successBrush,
                OperationStatus.Failed    => _failedBrush,
                OperationStatus.Cancelled => _cancelledBrush,
                OperationStatus.Aborted   => _abortedBrush,
                _                         => _defaultBrush,
            };
    }

    /// <summary>
    /// Status, logs, data, display name and elapsed time stay live and follow the operation's
    /// streams. OperationId, start time, type and FormattedInput are copied once here.
    /// </summary>
    public static OperationViewModel FromOperation(BaseOperationInfo operationInfo, TimeProvider provider)
    {
        // ElapsedTime waits for the first status other than the enum default. It then pairs every
        // status change with a 100 ms timer, prepended so the first tick is immediate, until a
        // terminal status arrives. One final value is then appended. Each emission shows
        // provider-local now minus StartTime, so a start at 10:00:00.000 read at 10:01:05.250
        // gives "01:05.250"; hours are not shown.
        var viewModel = new OperationViewModel
            {
                OperationId = operationInfo.OperationId,
                DisplayName = operationInfo.DisplayName.ToBindableReactiveProperty(),
                OperationType = operationInfo.OperationName,
                StartTime = operationInfo.StartTime,
                ParentOperationId = operationInfo.ParentOperationId,
                Status = operationInfo.Status.Select(s => s.ToString()).ToReadOnlyBindableReactiveProperty(),
                StatusBrush = operationInfo.Status.Select(ToStatusBrush).ToReadOnlyBindableReactiveProperty(_defaultBrush),
                Logs = operationInfo.Logs.ToReadOnlyBindableReactiveProperty(),
                OperationData = operationInfo.OperationData
                    .Select(data => data != null ? ObjectFormatter.Format(data) : "No data")
                    .ToReadOnlyBindableReactiveProperty("No data"),
                FormattedInput = operationInfo.OperationInput is { } input
                    ? ObjectFormatter.Format(input)
                    : "No input",
                // Elapsed time - starts once the operation leaves its initial state, freezes on completion
                ElapsedTime = operationInfo.Status
                    .Where(s => s != default(OperationStatus))
                    .Take(1)
                    .Concat(
                        operationInfo.Status
                            .CombineLatest(Observable.Timer(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)).Prepend(Unit.Default), (status, _) => status)
                            .TakeUntil(status => status is
                                OperationStatus.Failed
                                or OperationStatus.Successful
                                or OperationStatus.Cancelled
                                or OperationStatus.Aborted)
                            .Append(default(OperationStatus)))
                    .Select(provider, (_, c) => $"{c.GetLocalNow() - operationInfo.StartTime:mm\\:ss\\.fff}")
                    .ToReadOnlyBindableReactiveProperty(),
            };

        return viewModel;
    }

    /// <summary>
    /// Two view models built from the same operation are equal even when they are different
    /// instances.
    /// </summary>
    public bool Equals(OperationViewModel? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return OperationId.Equals(other.OperationId);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // An exact type match is required, so a derived type never equals this one through the
        // object overload.
        if (obj.GetType() != GetType())
            return false;

        return Equals((OperationViewModel)obj);
    }

    /// <summary>
    /// Hashes on OperationId so that hashing agrees with Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return OperationId.GetHashCode();
    }

    /// <summary>
    /// Dumps each root and, depth first, all of its descendants.
    /// </summary>
    public static string DumpAll(IEnumerable<OperationViewModel> operations)
    {
        var sb = new StringBuilder();

        foreach (var op in operations)
            DumpOperation(sb, op, 0);

        return sb.ToString();
    }

    private static void DumpOperation(StringBuilder sb, OperationViewModel op, int indent)
    {
        var pad = new string(' ', indent * 2);

        // Reads the current Value of each live property, so the dump is a snapshot taken at call
        // time.
        sb.AppendLine($"{pad}=== {op.OperationType} [{op.Status.Value}] {op.StartTime:HH:mm:ss.fff} ({op.ElapsedTime.Value}) {op.DisplayName.Value} ===");

        var input = op.FormattedInput;

        // The placeholder texts set in FromOperation count as empty, so those sections are left
        // out.
        if (!string.IsNullOrWhiteSpace(input) && input != "No input")
        {
            sb.AppendLine($"{pad}--- Input ---");
            // TrimEnd drops trailing whitespace, including a '\r' left over from "\r\n" line
            // endings.
            foreach (var line in input.Split('\n'))
                sb.AppendLine($"{pad}  {line.TrimEnd()}");
        }

        var logs = op.Logs.Value;

        if (!string.IsNullOrWhiteSpace(logs))
        {
            sb.AppendLine($"{pad}--- Logs ---");
            foreach (var line in logs.Split('\n'))
                sb.AppendLine($"{pad}  {line.TrimEnd()}");
        }

        var data = op.OperationData.Value;

        if (!string.IsNullOrWhiteSpace(data) && data != "No data")
        {
            sb.AppendLine($"{pad}--- Data ---");
            foreach (var line in data.Split('\n'))
                sb.AppendLine($"{pad}  {line.TrimEnd()}");
        }

        // Children are one indent level (two spaces) deeper than their parent.
        foreach (var child in op.Children)
        {
            DumpOperation(sb, child, indent + 1);
        }

        // A blank line ends each operation block, child blocks included.
        sb.AppendLine();
    }

    /// <summary>
    /// Children held in the list are not disposed here.
    /// </summary>
    public void Dispose()
    {
        Children.Dispose();
        DisplayName.Dispose();
        Status.Dispose();
        StatusBrush.Dispose();
        ElapsedTime.Dispose();
        OperationData.Dispose();
        Logs.Dispose();
    }
}
