/*
 * Chains delegating handlers in front of an inner handler and returns the outermost one, so
 * handlers[0] sees each request first.
 */
using System;
using System.Linq;
using System.Net.Http;

namespace EvriLix.Shared.Core.Extensions.Http;

public static class HttpClientExtensions
{
    public static HttpMessageHandler CreatePipeline(this HttpMessageHandler innerHandler, params DelegatingHandler[] handlers)
    {
        if (innerHandler == null)
            throw new ArgumentNullException(nameof(innerHandler), "Inner handler cannot be null.");

        if (handlers == null || handlers.Length == 0)
            return innerHandler;

        var pipeline = innerHandler;
        // Walking backwards wraps the last handler around the inner handler first.
        foreach (var handler in Enumerable.Reverse(handlers))
        {
            handler.InnerHandler = pipeline;
            pipeline = handler;
        }

        return pipeline;
    }
}
