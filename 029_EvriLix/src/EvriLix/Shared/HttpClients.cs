using System.Net.Http;

namespace EvriLix.Shared;

/** AnalyticsHttpClient is a wrapped HttpClient dedicated for sending analytics data and checking
API health. */
public class AnalyticsHttpClient(HttpMessageHandler handler) : HttpClient(handler, false);

/** BackendHttpClient is a wrapped HttpClient dedicated for sending data to the backend and
communicating with it. */
public class BackendHttpClient(HttpMessageHandler handler) : HttpClient(handler, false);

/** BackendHttpClientSilent is a wrapped HttpClient dedicated for pinging the backend silently,
to retrieve data in the background. */
public class BackendHttpClientSilent(HttpMessageHandler handler) : HttpClient(handler, false);

/** CloudStorageHttpClient is a wrapped HttpClient dedicated for communicating
with cloud storage. */
public class CloudStorageHttpClient(HttpMessageHandler handler) : HttpClient(handler, false);

/** DefaultHttpClient is a default wrapped HttpClient. */
public class DefaultHttpClient(HttpMessageHandler handler) : HttpClient(handler, false);

/** TokenHttpClient is a wrapped HttpClient dedicated for retrieving and refreshing tokens. */
public class TokenHttpClient(HttpMessageHandler handler) : HttpClient(handler, false);
