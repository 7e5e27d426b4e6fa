/*
 * Chains delegating handlers in front of an inner handler so requests pass through them in the
 * given order before reaching it.
 */
using System;
using System.Linq;
using System.Net.Http;

namespace EvriLix.Shared.Core.Extensions.Http.HttpClient;

public static class HttpClientExtensions
{
    public static HttpMessageHandler CreatePipeline(
        this HttpMessageHandler innerHandler,
        params DelegatingHandler[]? handlers)
    {
        if (innerHandler == null)
        {
            throw new ArgumentNullException(nameof(innerHandler), "Inner handler cannot be null.");
        }

        // With no handlers, the inner handler is returned unchanged.
        if (handlers is null || handlers.Length == 0)
        {
            return innerHandler;
        }

        var currentHandler = innerHandler;

        // Walking backwards wraps each handler around the chain so far: for [A, B] over I, B wraps
        // I, then A wraps B, and A is returned.
        foreach (var handler in handlers.Reverse())
        {
            handler.InnerHandler = currentHandler;
            currentHandler = handler;
        }

        return currentHandler;
    }
}
