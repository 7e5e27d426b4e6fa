using System;
using System.Net.Http;
using System.Linq;

namespace EvriLix.Shared.Core;

public static class HttpClientExtensions
{
    /// <summary>
    /// Returns the http message handler pipeline in which the inner handler is executed after all delegating handlers
    /// </summary>
    /// <param name="innerHandler">http message handler to be executed after all delegating handlers</param>
    /// <param name="handlers">delegated handlers that are executed in order</param>
    /// <returns>http message handler</returns>
    public static HttpMessageHandler CreatePipeline(this HttpMessageHandler innerHandler, params DelegatingHandler[] handlers)
    {
        if (innerHandler == null)
        {
            throw new ArgumentNullException(nameof(innerHandler), "Inner handler cannot be null.");
        }

        if (handlers == null || handlers.Length == 0)
        {
            return innerHandler;
        }

        var pipeline = innerHandler;
        foreach (var handler in handlers.Reverse())
        {
            handler.InnerHandler = pipeline;
            pipeline = handler;
        }

        return pipeline;
    }
}
