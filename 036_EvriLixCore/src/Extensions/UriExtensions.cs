/*
 * Reads and edits URI query strings through HttpUtility's parsed collection.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace EvriLix.Core.Extensions
{
    public static class UriExtensions
    {
        public static Dictionary<string, string> ParseQuery(this Uri uri)
        {
            var queryParameters = new Dictionary<string, string>();
            var parsedQuery = HttpUtility.ParseQueryString(uri.Query);

            // ParseQueryString joins repeated keys into one comma-separated value, so Add never
            // sees a duplicate. A part without '=' has a null key and is skipped.
            foreach (object param in parsedQuery)
            {
                if (param == null) continue;
                queryParameters.Add(param.ToString(), parsedQuery.Get(param.ToString()));
            }

            return queryParameters;
        }

        public static Uri AddNonEmptyParameter(this Uri url, string paramName, string paramValue)
        {
            // A null or empty value returns the same Uri unchanged instead of adding "name=".
            if (string.IsNullOrEmpty(paramValue)) return url;

            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // The indexer replaces any existing value for this name, and ToString URL-encodes the
            // result.
            query[paramName] = paramValue;
            uriBuilder.Query = query.ToString();
            return uriBuilder.Uri;
        }
    }
}
