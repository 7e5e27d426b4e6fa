using System;
using System.Collections.Generic;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine;
using Microsoft.Extensions.Logging.Abstractions;
using R3;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 018: the registries the UI reads, held deletes waiting for the user's answer and deletes the
/// engine could not carry out.
/// </summary>
public class SyncEngineRegistryTests
{
    private static HeldDeleteRequest Request(long fileId) => new()
    {
        FileId = new FileId(fileId),
        Name = "Reports",
        IsDirectory = true,
        Question = HeldDeleteQuestion.LargeDelete,
        NodesDestroyed = 120,
        Absence = ReplicaAbsence.Destroyed
    };

    [Fact]
    public void DeleteConsentRegistry_HoldsOneQuestionPerFile_AndParksTheAnswerUntilConsumed()
    {
        var registry = new DeleteConsentRegistry(NullLogger<DeleteConsentRegistry>.Instance);
        var answers = new List<DeleteConsentAnswer>();
        using var subscription = registry.Answered.Subscribe(answers.Add);

        Assert.True(registry.TryHold(Request(5)));
        Assert.False(registry.TryHold(Request(5)));
        var held = Assert.Single(registry.HeldSnapshot());
        Assert.Equal(120, held.NodesDestroyed);

        registry.Decline(held.Id);
        registry.Confirm(held.Id);
        registry.Confirm(Guid.NewGuid());

        var answer = Assert.Single(answers);
        Assert.False(answer.Confirmed);
        Assert.Empty(registry.HeldSnapshot());
        Assert.Equal(ConsentDecision.Refused, registry.DecisionFor(new FileId(5)));

        registry.ConsumeDecision(new FileId(5));
        Assert.Null(registry.DecisionFor(new FileId(5)));
        Assert.True(registry.TryHold(Request(5)));
    }

    [Fact]
    public void BlockedDeleteRegistry_KeepsTheLatestBlockerPerFolder_UntilCleared()
    {
        var registry = new BlockedDeleteRegistry(NullLogger<BlockedDeleteRegistry>.Instance);
        var folder = new FileId(3);

        registry.Report(new BlockedDelete { FolderFileId = folder, Name = "a", IsDirectory = true, BlockerFileId = new FileId(10) });
        registry.Report(new BlockedDelete { FolderFileId = folder, Name = "a", IsDirectory = true, BlockerFileId = new FileId(11) });

        Assert.Equal(new FileId(11), Assert.Single(registry.Blocked).Value.BlockerFileId);

        registry.Clear(folder);
        Assert.Empty(registry.Blocked);
    }
}
