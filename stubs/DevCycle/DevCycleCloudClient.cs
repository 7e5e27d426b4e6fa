// Stand-in for the DevCycle server SDK (a remote feature-flag service; not served): a client that
// answers every flag with the default value the caller passes, marked as defaulted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevCycle.SDK.Server.Common.Model;
using DevCycle.SDK.Server.Common.Model.Cloud;
using Microsoft.Extensions.Logging;

namespace DevCycle.SDK.Server.Common.Model
{
    public class Variable<T>
    {
        public Variable(string key, T value, bool isDefaulted)
        {
            Value = value;
            IsDefaulted = isDefaulted;
        }

        public T Value { get; }

        public bool IsDefaulted { get; }
    }
}

namespace DevCycle.SDK.Server.Common.Model.Cloud
{
    public class DevCycleUser
    {
        public DevCycleUser(string userId, string email, string name, string language, string country,
            string appVersion, double appBuild, Dictionary<string, object> customData)
        {
            CustomData = customData;
        }

        public Dictionary<string, object> CustomData { get; }
    }
}

namespace DevCycle.SDK.Server.Cloud.Api
{
    public class DevCycleCloudClient : IDisposable
    {
        internal DevCycleCloudClient(string sdkKey, ILoggerFactory loggerFactory)
        {
            LoggerFactory = loggerFactory;
        }

        internal ILoggerFactory LoggerFactory { get; }

        public Task<Variable<T>> VariableAsync<T>(DevCycleUser user, string key, T defaultValue)
        {
            return Task.FromResult(new Variable<T>(key, defaultValue, true));
        }

        public void Dispose()
        {
            LoggerFactory?.Dispose();
        }
    }

    public class DevCycleCloudClientBuilder
    {
        private string _sdkKey;
        private ILoggerFactory _loggerFactory;

        public DevCycleCloudClientBuilder SetSDKKey(string sdkKey)
        {
            _sdkKey = sdkKey;
            return this;
        }

        public DevCycleCloudClientBuilder SetLogger(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            return this;
        }

        public DevCycleCloudClient Build()
        {
            return new DevCycleCloudClient(_sdkKey, _loggerFactory);
        }
    }
}
