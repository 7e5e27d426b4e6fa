using R3;

namespace EvriLix.Shared.Data;

/// <summary>
/// Pairs each current value with an observable of the same data: CurrentStatus with Status and
/// CurrentDisplayName with DisplayName.
/// </summary>
public abstract class BaseOperationInfo {
  public abstract Guid? ParentOperationId { get; }
  public abstract Guid OperationId { get; }
  public abstract OperationStatus CurrentStatus { get; }
  public abstract Observable<OperationStatus> Status { get; }
  public abstract DateTimeOffset StartTime { get; }
  /// <summary>
  /// EndTime stays null until the operation ends, and ParentOperationId is null for a top-level
  /// operation.
  /// </summary>
  public abstract DateTimeOffset? EndTime { get; }
  public abstract string OperationName { get; }
  public abstract Observable<string> DisplayName { get; }
  public abstract string CurrentDisplayName { get; }
  public abstract Observable<string> Logs { get; }
  /// <summary>
  /// Values are untyped, so consumers must type-check them before use.
  /// </summary>
  public abstract Observable<object?> OperationData { get; }

  /// <summary>
  /// It's not possible to know what type of data was produced by the Operation.
  /// In case we need to use this property we can always do this:
  /// OperationInput is { } operationInput && operationInput.GetType() == typeof(FileOperationData)
  /// </summary>
  public abstract object? OperationInput { get; }
}
