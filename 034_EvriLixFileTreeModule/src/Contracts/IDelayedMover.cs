/*
 * Declares an asynchronous batch move keyed by Guid, each entry pairing source and target paths.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.FileTreeModule.Contracts;

internal interface IDelayedMover
{
    Task Move(Dictionary<Guid, (string SourcePath, string TargetPath)> moves);
}
