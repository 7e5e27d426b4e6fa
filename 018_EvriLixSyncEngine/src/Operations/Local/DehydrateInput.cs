/*
 * Carries a local file's id for dehydration; its text form is that id's value.
 */
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local;

internal record DehydrateInput : LocalOperationInput {

    public override string ToString() => FileId!.Value.ToString();
}
