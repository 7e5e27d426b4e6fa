using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FeatureConfig;
using FeatureConfig.Abstractions;
using Xunit;

namespace EvriLix.Tests;

public class FeatureConfigTests
{
    private const string Id = "EvriLix_PROD";

    private const string Config = """
        { "Version": 1, "Configs": [
          { "Feature": "UpdateIsForced", "Type": "bool", "Settings": [
            { "Value": true, "Weight": 2, "AppVersion": ">=2.0" },
            { "Value": false, "Weight": 1 } ] },
          { "Feature": "FeedbackBatchThreshold", "Type": "int", "Settings": [ { "Value": 25, "Weight": 1 } ] } ] }
        """;

    private sealed class FileProvider : IFileProvider
    {
        public readonly Dictionary<string, string> Files = new();

        public Task<byte[]> GetAsync(string fileName, CancellationToken ct) =>
            Files.TryGetValue(fileName, out var text) ? Task.FromResult(Encoding.UTF8.GetBytes(text)) : throw new FileNotFoundException(fileName);

        public void Serve(string json, string hash)
        {
            Files[$"{Id}.json"] = json;
            Files[$"{Id}.sha1"] = hash;
        }
    }

    private static IFeatureConfig Create(FileProvider provider, string appVersion, string cacheFolder = null)
    {
        var builder = new FeatureConfigFactoryBuilder().WithFileProvider(provider).WithAppEnvironment("default", Version.Parse(appVersion));
        if (cacheFolder != null) builder.WithFileBackedCache(cacheFolder);
        return builder.Build().Create(Id);
    }

    [Fact]
    public async Task ValuesFollowTheHeaviestSettingThatFitsTheAppVersion()
    {
        var provider = new FileProvider();
        provider.Serve(Config, "1");

        var older = Create(provider, "1.5");
        await older.Synchronize();
        Assert.False(await older.GetValue("UpdateIsForced", default, true));
        Assert.Equal(25, await older.GetValue("FeedbackBatchThreshold", default, 10));
        Assert.Equal(10, await older.GetValue("Missing", default, 10));

        var newer = Create(provider, "2.1");
        await newer.Synchronize();
        Assert.True(await newer.GetValue("UpdateIsForced", default, false));
    }

    [Fact]
    public async Task AConfigWithABadValueIsRefusedAndTheLastValidOneKept()
    {
        var provider = new FileProvider();
        var bad = Config.Replace("\"Value\": false", "\"Value\": \"no\"");
        provider.Serve(bad, "0");
        var config = Create(provider, "1.5");
        await config.Synchronize();
        Assert.True(await config.GetValue("UpdateIsForced", default, true));

        provider.Serve(Config, "1");
        await config.Synchronize();
        provider.Serve(bad, "2");
        await config.Synchronize();
        Assert.False(await config.GetValue("UpdateIsForced", default, true));
    }

    [Fact]
    public async Task AFileBackedCacheServesTheLastConfigWhenTheStoreFails()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            var provider = new FileProvider();
            provider.Serve(Config, "1");
            await Create(provider, "1.5", folder).Synchronize();

            provider.Files.Clear();
            var restarted = Create(provider, "1.5", folder);
            await restarted.Synchronize();
            Assert.Equal(25, await restarted.GetValue("FeedbackBatchThreshold", default, 10));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
