// Stand-in for the Google Drive v3 API client (Google.Apis.Drive.v3, not served): the service, requests and data
// that 050's Google Drive integration calls. The requests are built on the served Google.Apis client library, which
// sends them to Drive's REST API (files.list, files.create with a resumable upload, about.get) and parses the replies.
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            Files = new FilesResource(this);
            About = new AboutResource(this);
        }

        public FilesResource Files { get; }

        public AboutResource About { get; }

        public override string Name => "drive";

        public override string BaseUri => BaseUriOverride ?? "https://www.googleapis.com/drive/v3/";

        public override string BasePath => "drive/v3/";

        public override string BatchUri => "https://www.googleapis.com/batch/drive/v3";

        public override string BatchPath => "batch/drive/v3";

        public override IList<string> Features => new string[0];

        public class Scope
        {
            public static string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }
    }

    /// <summary>A Drive request: the Fields parameter that every Drive method takes.</summary>
    public abstract class DriveBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected DriveBaseServiceRequest(IClientService service) : base(service)
        {
        }

        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            RequestParameters.Add("fields", new Parameter { Name = "fields", IsRequired = false, ParameterType = "query" });
        }
    }

    public class AboutResource
    {
        private readonly IClientService _service;

        public AboutResource(IClientService service)
        {
            _service = service;
        }

        public GetRequest Get() => new GetRequest(_service);

        public class GetRequest : DriveBaseServiceRequest<Data.About>
        {
            public GetRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            public override string MethodName => "get";

            public override string HttpMethod => "GET";

            public override string RestPath => "about";
        }
    }

    public class FilesResource
    {
        private readonly IClientService _service;

        public FilesResource(IClientService service)
        {
            _service = service;
        }

        public ListRequest List() => new ListRequest(_service);

        public CreateRequest Create(Data.File body) => new CreateRequest(_service, body);

        public CreateMediaUpload Create(Data.File body, Stream stream, string contentType) =>
            new CreateMediaUpload(_service, body, stream, contentType);

        public class ListRequest : DriveBaseServiceRequest<Data.FileList>
        {
            public ListRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            public override string MethodName => "list";

            public override string HttpMethod => "GET";

            public override string RestPath => "files";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("q", new Parameter { Name = "q", IsRequired = false, ParameterType = "query" });
            }
        }

        public class CreateRequest : DriveBaseServiceRequest<Data.File>
        {
            private readonly Data.File _body;

            public CreateRequest(IClientService service, Data.File body) : base(service)
            {
                _body = body;
                InitParameters();
            }

            public override string MethodName => "create";

            public override string HttpMethod => "POST";

            public override string RestPath => "files";

            protected override object GetBody() => _body;
        }

        /// <summary>A file's content and metadata, sent as a resumable upload.</summary>
        public class CreateMediaUpload : ResumableUpload<Data.File, Data.File>
        {
            public CreateMediaUpload(IClientService service, Data.File body, Stream stream, string contentType)
                : base(service, "/upload/" + service.BasePath + "files", "POST", stream, contentType)
            {
                Body = body;
            }

            [RequestParameter("fields", RequestParameterType.Query)]
            public virtual string Fields { get; set; }
        }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    public class File
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        [JsonProperty("mimeType")]
        public virtual string MimeType { get; set; }

        [JsonProperty("parents")]
        public virtual IList<string> Parents { get; set; }

        [JsonProperty("webViewLink")]
        public virtual string WebViewLink { get; set; }
    }

    public class FileList
    {
        [JsonProperty("files")]
        public virtual IList<File> Files { get; set; }
    }

    public class About
    {
        [JsonProperty("storageQuota")]
        public virtual StorageQuotaData StorageQuota { get; set; }

        public class StorageQuotaData
        {
            [JsonProperty("limit")]
            public virtual long? Limit { get; set; }

            [JsonProperty("usage")]
            public virtual long? Usage { get; set; }
        }
    }
}
