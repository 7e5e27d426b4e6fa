// Stand-in for the Google Cloud Firestore client (Google.Cloud.Firestore, not served): the database, collection and
// document that 054's FeedbackToFirestore writes through. A document is written with Firestore's REST API
// (documents.patch without a mask replaces the whole document), authorized by the served Google.Apis.Auth from the
// service account JSON that the client builder is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Firestore.V1;
using Newtonsoft.Json.Linq;

namespace Google.Cloud.Firestore.V1
{
    public class FirestoreClient
    {
        internal FirestoreClient(ICredential credential) => Credential = credential;

        internal ICredential Credential { get; }

        internal static readonly HttpClient Http = new HttpClient();
    }

    public class FirestoreClientBuilder
    {
        public string JsonCredentials { get; set; }

        public Task<FirestoreClient> BuildAsync(CancellationToken cancellationToken = default)
        {
            var credential = GoogleCredential.FromJson(JsonCredentials)
                .CreateScoped("https://www.googleapis.com/auth/datastore");
            return Task.FromResult(new FirestoreClient(credential));
        }
    }
}

namespace Google.Cloud.Firestore
{
    public class FirestoreDb
    {
        private FirestoreDb(string projectId, FirestoreClient client)
        {
            ProjectId = projectId;
            Client = client;
        }

        public string ProjectId { get; }

        internal FirestoreClient Client { get; }

        public static Task<FirestoreDb> CreateAsync(string projectId = null, FirestoreClient client = null) =>
            Task.FromResult(new FirestoreDb(projectId, client ?? throw new ArgumentNullException(nameof(client))));

        public CollectionReference Collection(string path) => new CollectionReference(this, path);
    }

    public class CollectionReference
    {
        internal CollectionReference(FirestoreDb database, string path)
        {
            Database = database;
            Path = path;
        }

        public FirestoreDb Database { get; }

        public string Path { get; }

        public DocumentReference Document(string documentId) => new DocumentReference(Database, Path + "/" + documentId);
    }

    public class DocumentReference
    {
        internal DocumentReference(FirestoreDb database, string path)
        {
            Database = database;
            Path = path;
        }

        public FirestoreDb Database { get; }

        public string Path { get; }

        public async Task SetAsync(object documentData, CancellationToken cancellationToken = default)
        {
            var fields = new JObject();
            foreach (DictionaryEntry field in (IDictionary)documentData)
            {
                fields[(string)field.Key] = ToValue(field.Value);
            }

            var uri = $"https://firestore.googleapis.com/v1/projects/{Database.ProjectId}/databases/(default)/documents/{Path}";
            using var request = new HttpRequestMessage(HttpMethod.Patch, uri)
            {
                Content = new StringContent(new JObject { ["fields"] = fields }.ToString(), Encoding.UTF8, "application/json"),
            };
            var token = await Database.Client.Credential.GetAccessTokenForRequestAsync(uri, cancellationToken);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await FirestoreClient.Http.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
        }

        private static JObject ToValue(object value) => value switch
        {
            null => new JObject { ["nullValue"] = null },
            string text => new JObject { ["stringValue"] = text },
            bool flag => new JObject { ["booleanValue"] = flag },
            int or long => new JObject { ["integerValue"] = Convert.ToString(value, CultureInfo.InvariantCulture) },
            double or float => new JObject { ["doubleValue"] = Convert.ToDouble(value, CultureInfo.InvariantCulture) },
            _ => new JObject { ["stringValue"] = Convert.ToString(value, CultureInfo.InvariantCulture) },
        };
    }
}
