namespace EvriLix.Api.Utility
{
    /// <summary>
    /// <see cref="UrlQueryBuilder.GetUrlWithParams"/> as an extension of the endpoint string.
    /// </summary>
    public static class UrlQueryBuilderExtensions
    {
        public static string GetUrlWithParams(this string endpoint, object data)
            => UrlQueryBuilder.GetUrlWithParams(endpoint, data);
    }
}
