/*
 * Holds an immutable verdict about deleting a root. Callers must set the decision and its reason,
 * and can add a blocking file id, a replica absence and a count of nodes enumerated. Text output,
 * hashing and equality all cover the same five fields in the same order. Two verdicts are
 * therefore equal only when every field matches.
 */
namespace EvriLix.SyncEngine;

using System;
using System.Collections.Generic;
using System.Text;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

/// <summary>
/// The required init properties force an object initializer to set Decision and Reason, but
/// default(DeleteRootVerdict) skips that and leaves Reason null.
/// </summary>
internal readonly struct DeleteRootVerdict : IEquatable<DeleteRootVerdict> {
    private readonly DeleteRootDecision _decision;
    private readonly string _reason;
    private readonly FileId _blockingFileId;
    private readonly ReplicaAbsence _absence;
    private readonly int _nodesEnumerated;
    public required DeleteRootDecision Decision {
        get { return _decision; }
        init { _decision = value; }
    }
    public required string Reason {
        get { return _reason; }
        init { _reason = value; }
    }
    public FileId BlockingFileId {
        get { return _blockingFileId; }
        init { _blockingFileId = value; }
    }
    public ReplicaAbsence Absence {
        get { return _absence; }
        init { _absence = value; }
    }
    public int NodesEnumerated {
        get { return _nodesEnumerated; }
        init { _nodesEnumerated = value; }
    }
    public override string ToString() {
        StringBuilder e;
        e = new StringBuilder();
        e.Append(nameof(DeleteRootVerdict));
        e.Append(" { ");
        // PrintMembers always returns true, so the closing brace always gets a leading space,
        // giving text such as "DeleteRootVerdict { Decision = …, NodesEnumerated = 3 }".
        if (this.PrintMembers(builder: e)) {
            e.Append(' ');
        }
        e.Append('}');
        return e.ToString();
    }
    private bool PrintMembers(StringBuilder builder) {
        builder.Append("Decision = ");
        builder.Append(this.Decision.ToString());
        builder.Append(", Reason = ");
        // A null Reason, as in a default instance, appends nothing after the equals sign.
        builder.Append((object)this.Reason);
        builder.Append(", BlockingFileId = ");
        builder.Append(this.BlockingFileId.ToString());
        builder.Append(", Absence = ");
        builder.Append(this.Absence.ToString());
        builder.Append(", NodesEnumerated = ");
        builder.Append(this.NodesEnumerated.ToString());
        return true;
    }
    /// <summary>
    /// Defined through == so both operators can never disagree.
    /// </summary>
    public static bool operator !=(DeleteRootVerdict left, DeleteRootVerdict right) {
        return !(left == right);
    }
    public static bool operator ==(DeleteRootVerdict left, DeleteRootVerdict right) {
        return left.Equals(right);
    }
    public override int GetHashCode() {
        // Folds each field's hash in turn by multiplying the running value by a fixed factor
        // before adding the next. A null Reason hashes through the default comparer without
        // throwing.
        return (((EqualityComparer<DeleteRootDecision>.Default.GetHashCode(this._decision) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._reason)) * -1521134295 + EqualityComparer<FileId>.Default.GetHashCode(this._blockingFileId)) * -1521134295 + EqualityComparer<ReplicaAbsence>.Default.GetHashCode(this._absence)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this._nodesEnumerated);
    }
    public override bool Equals(object obj) {
        // A null or a boxed value of another type yields false.
        return obj is DeleteRootVerdict && this.Equals(other: (DeleteRootVerdict)obj);
    }
    public bool Equals(DeleteRootVerdict other) {
        // Reason is compared with ordinal, case-sensitive string equality.
        return EqualityComparer<DeleteRootDecision>.Default.Equals(this._decision, other._decision) && EqualityComparer<string>.Default.Equals(this._reason, other._reason) && EqualityComparer<FileId>.Default.Equals(this._blockingFileId, other._blockingFileId) && EqualityComparer<ReplicaAbsence>.Default.Equals(this._absence, other._absence) && EqualityComparer<int>.Default.Equals(this._nodesEnumerated, other._nodesEnumerated);
    }
}
