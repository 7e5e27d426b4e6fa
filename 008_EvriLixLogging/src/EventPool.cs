using System;
using System.Collections.Concurrent;

namespace EvriLix.Logging;

/// <summary>
/// Reuses ActivityDatabase's events: producers rent on any thread, the writer returns them after
/// each batch, so a busy log allocates no new event once the pools are warm.
/// </summary>
internal sealed class EventPool
{
    private readonly ConcurrentDictionary<Type, ConcurrentQueue<DbEvent>> _pools = new();

    public CallbackEvent RentCallback() => Rent<CallbackEvent>();
    public RenameEvent RentRename() => Rent<RenameEvent>();
    public JournalEvent RentJournal() => Rent<JournalEvent>();
    public OwnOpEvent RentOwnOp() => Rent<OwnOpEvent>();
    public RalveRiaEvent RentRalveRia() => Rent<RalveRiaEvent>();
    public KnownIdEvent RentKnownId() => Rent<KnownIdEvent>();
    public KnownNodeIdEvent RentKnownNodeId() => Rent<KnownNodeIdEvent>();
    public TruncateEvent RentTruncate() => Rent<TruncateEvent>();

    public void Return(DbEvent evt)
    {
        GetPool(evt.GetType()).Enqueue(evt);
    }

    private T Rent<T>() where T : DbEvent, new()
    {
        return GetPool(typeof(T)).TryDequeue(out var evt) ? (T)evt : new T();
    }

    private ConcurrentQueue<DbEvent> GetPool(Type type) => _pools.GetOrAdd(type, _ => new ConcurrentQueue<DbEvent>());
}
