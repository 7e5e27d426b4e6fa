/*
 * Appends a query string built from an object's properties to an endpoint. The object is converted
 * to a JObject; each top-level name is URL-encoded and its value added, with arrays repeated under
 * key[] and booleans written as 1 or 0. Null values are dropped and nested objects throw.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace EvriLix.Api.Utility
{
    public class UrlQueryBuilder
    {
        private const char QUERY_START = '?';
        private const char QUERY_PARAMS_SEPARATOR = '&';
        private const string BOOLEAN_VALUE_TRUE = "1";
        private const string BOOLEAN_VALUE_FALSE = "0";

        /// <summary>
        /// Example: /files with new { ids = new[] { 3, 4 }, hidden = true, q = "a b" } gives
        /// /files?ids[]=3&amp;ids[]=4&amp;hidden=1&amp;q=a+b; an object whose values are all null
        /// adds nothing.
        /// </summary>
        public static string GetUrlWithParams(string endpoint, object data)
        {
            return endpoint + BuildQuery(data);
        }

        private static string BuildQuery(object data)
        {
            var queryBuilder = new StringBuilder();

            foreach (var child in JObject.FromObject(data).Children())
            {
                var jProperty = child as JProperty;
                if (jProperty == null) continue;

                AddKeyValuePairRecursive(UrlEncode(jProperty.Name), jProperty.Value, queryBuilder);
            }

            return queryBuilder.ToString();
        }

        private static void AddKeyValuePairRecursive(string key, JToken property, StringBuilder queryBuilder)
        {
            if (property.Type == JTokenType.Object)
            {
                throw new NotSupportedException("Nested objects are not supported.");
            }

            if (property is JArray jArray)
            {
                foreach (var element in jArray)
                {
                    AddKeyValuePairRecursive($"{key}[]", element, queryBuilder);
                }

                return;
            }

            if (property is JValue jValue && jValue.Value != null)
            {
                // The first written pair opens with '?' and each later one with '&', so skipped
                // nulls leave no stray separator.
                queryBuilder.Append(queryBuilder.Length == 0 ? QUERY_START : QUERY_PARAMS_SEPARATOR);
                queryBuilder.AppendFormat("{0}={1}", key, ConvertValue(jValue));
            }
        }
        
        private static string UrlEncode(string value) => HttpUtility.UrlEncode(value, Encoding.UTF8);

        private static string ConvertValue(JValue jValue) =>
            jValue.Type == JTokenType.Boolean
                ? ((bool?) jValue.Value) == true ? BOOLEAN_VALUE_TRUE : BOOLEAN_VALUE_FALSE
                : UrlEncode(jValue.Value?.ToString() ?? string.Empty);
    }
}
