using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.V4;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 014/019/042: the app's side of the native core: id and quota mapping, error codes to exceptions, the data
/// reader and writer that the core reads uploads and writes downloads through, the token-refresh retry, and the
/// bridge's feature list layout.
/// </summary>
public class V4Tests
{
    private sealed class TokenRenewal(bool renews) : ITokenRenewService
    {
        public int Calls;

        public Task<bool> TryRenewToken(CancellationToken token = default)
        {
            Calls++;
            return Task.FromResult(renews);
        }

        public Task<bool> TryBindDevice(DeviceIdentifier deviceId, CancellationToken token = default) => throw new NotSupportedException();

        public Task<bool> TryUnbindDevice(CancellationToken token = default) => throw new NotSupportedException();
    }

    private sealed class Wrapper(ITokenRenewService renewal) : RalveRiaWrapper(renewal)
    {
        public Task<int> Run(Func<Task<int>> action) => WithTokenRefresh(action);
    }

    [Fact]
    public void Uuid_RoundTripsThroughGuid_WithLowHoldingTheLeadingBytes()
    {
        var guid = Guid.Parse("00112233-4455-6677-8899-aabbccddeeff");

        var uuid = guid.ToUuid();

        Assert.Equal(guid, uuid.ToGuid());
        Assert.Equal(BitConverter.ToInt64(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 }), uuid.Low);
    }

    [Fact]
    public void Quota_LimitIsAvailablePlusUsed()
    {
        var quota = new ralveria.Quota(available: 30, used: 70).ToUserQuota();

        Assert.Equal(100, quota.Limit);
        Assert.Equal(0.7, quota.UsedFraction, 3);
    }

    [Theory]
    [InlineData(ralveria.ErrorCode.Unauthorized, "denied", typeof(UnauthorizedException))]
    [InlineData(ralveria.ErrorCode.ConstraintViolation, "bad move", typeof(ConstraintViolationException))]
    [InlineData(ralveria.ErrorCode.ConstraintViolation, "The name of the destination exceeds maximum supported size (255)", typeof(NameTooLongException))]
    [InlineData(ralveria.ErrorCode.QuotaExceeded, "full", typeof(QuotaExceededException))]
    public void CoreErrors_BecomeTheirExceptions_WithTheCoreMessage(ralveria.ErrorCode code, string message, Type expected)
    {
        var exception = new ralveria.Error(message, code).ToRalveRiaException();

        Assert.IsType(expected, exception);
        Assert.Equal(message, exception.Message);
    }

    [Fact]
    public void FailedResult_EnsureSuccessThrowsTheMappedException()
    {
        var result = ralveria.Result<long>.FromError(new ralveria.Error("offline", ralveria.ErrorCode.ConnectionFailure));

        Assert.Throws<ConnectionFailureException>(() => result.EnsureSuccess());
    }

    [Fact]
    public async Task DataReader_ReadsTheRequestedBytesInOrder()
    {
        using var reader = new RalveRiaDataReader(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }));

        var first = await reader.Read(2);
        var rest = await reader.Read(3);

        Assert.Equal(5, reader.Size());
        Assert.Equal(new byte[] { 1, 2 }, first.GetValue());
        Assert.Equal(new byte[] { 3, 4, 5 }, rest.GetValue());
    }

    [Fact]
    public async Task DataReader_AnEarlierReadKeepsItsBytes_WhenTheSizeFillsTheRentedBuffer()
    {
        var data = new byte[32];
        new Random(7).NextBytes(data);
        using var reader = new RalveRiaDataReader(new MemoryStream(data));

        var first = (await reader.Read(16)).GetValue();
        var second = (await reader.Read(16)).GetValue();

        Assert.Equal(data[..16], first);
        Assert.Equal(data[16..], second);
    }

    [Fact]
    public async Task DataReader_PastTheEnd_GivesAnErrorResult()
    {
        using var reader = new RalveRiaDataReader(new MemoryStream(new byte[] { 1 }));

        var result = await reader.Read(4);

        Assert.False(result.IsSuccessful);
    }

    [Fact]
    public async Task DataWriter_WritesToTheStream_AndRefusesAReadOnlyOne()
    {
        var target = new MemoryStream();
        var writer = new RalveRiaDataWriter(target);

        var result = await writer.Write(new byte[] { 7, 8 });

        Assert.True(result.IsSuccessful);
        Assert.Equal(new byte[] { 7, 8 }, target.ToArray());
        Assert.Throws<ArgumentException>(() => new RalveRiaDataWriter(new MemoryStream(new byte[1], writable: false)));
    }

    [Fact]
    public async Task WithTokenRefresh_RetriesOnceAfterARenewal()
    {
        var renewal = new TokenRenewal(renews: true);
        var attempts = 0;

        var value = await new Wrapper(renewal).Run(() => ++attempts == 1 ? throw new UnauthorizedException("expired") : Task.FromResult(42));

        Assert.Equal(42, value);
        Assert.Equal(2, attempts);
        Assert.Equal(1, renewal.Calls);
    }

    [Fact]
    public async Task WithTokenRefresh_RethrowsWhenTheTokenCannotBeRenewed()
    {
        var renewal = new TokenRenewal(renews: false);
        var attempts = 0;

        await Assert.ThrowsAsync<UnauthorizedException>(() => new Wrapper(renewal).Run(() =>
        {
            attempts++;
            throw new UnauthorizedException("expired");
        }));

        Assert.Equal(1, attempts);
    }

    [Fact]
    public unsafe void FeatureList_CrossesTheBridgeAsOneByte()
    {
        ralveria.FeatureList native = default;

        ralveria_bridge.FeatureList.ToCpp(&native, new ralveria_bridge.FeatureList(trashBin: true));

        Assert.Equal(1, *(byte*)&native);
        Assert.True(ralveria_bridge.FeatureList.FromCpp(&native).TrashBin);
    }
}
