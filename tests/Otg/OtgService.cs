using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Otg.Client;

namespace Nwi.Tests.Otg
{
    /// <summary>
    /// Serves files by their unescaped path below the client's base address; anything else is 404.
    /// </summary>
    sealed class OtgService : HttpMessageHandler
    {
        public const string BaseAddress = "http://otg.test/regions/us/";
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<HttpRequestMessage> Requests = new List<HttpRequestMessage>();
        public HttpStatusCode? Status;

        public OtgService Add(string path, string json) => Add(path, Encoding.UTF8.GetBytes(json));

        public OtgService Add(string path, byte[] bytes)
        {
            Files[path] = bytes;
            return this;
        }

        public OtgClient Client() => new OtgClient(new HttpClient(this) { BaseAddress = new Uri(BaseAddress) });

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            var path = Uri.UnescapeDataString(request.RequestUri.AbsolutePath).Substring(new Uri(BaseAddress).AbsolutePath.Length);
            var response = Status.HasValue ? new HttpResponseMessage(Status.Value)
                : Files.TryGetValue(path, out var bytes) ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
            response.RequestMessage = request;
            return Task.FromResult(response);
        }

        public const string Urn = "urn:adsk.wipprod:fs.file:vf.archA001?version=3";
        public const string EncodedUrn = "dXJuOmFkc2sud2lwcHJvZDpmcy5maWxlOnZmLmFyY2hBMDAxP3ZlcnNpb249Mw";
        public const string ViewId = "08f99ae5-b8be-4f8d-881b-128675723c10";

        /// <summary>A derivative manifest whose second child carries the OTG manifest.</summary>
        public const string Manifest = @"{
  ""startedAt"": ""Sat Jan 28 10:00:00 UTC 2023"",
  ""children"": [
    { ""inputFileType"": ""rvt"" },
    { ""otg_manifest"": {
        ""version"": 1, ""status"": ""success"", ""urn"": """ + EncodedUrn + @""",
        ""paths"": { ""version_root"": ""$otg_cdn$/4/ver/"", ""shared_root"": ""$otg_cdn$/4/shared/"", ""global_sharding"": 2 },
        ""pdb_manifest"": {
          ""pdb_version_rel_path"": ""pdb/"", ""pdb_shared_rel_path"": ""pdb/"",
          ""publisher_info"": { ""app_name"": ""Revit"", ""supports_stable_ids"": true },
          ""assets"": [
            { ""tag"": ""dbid"", ""type"": ""DbIdMapping"", ""uri"": ""dbid.idx"", ""isShared"": false },
            { ""tag"": ""avs"", ""type"": ""PropertyAVsBinary"", ""uri"": ""avs.idx"", ""isShared"": false },
            { ""tag"": ""offsets"", ""type"": ""PropertyOffsetsBinary"", ""uri"": ""offsets.idx"", ""isShared"": false },
            { ""tag"": ""attrs"", ""type"": ""PropertyAttributes"", ""uri"": ""attrs.json"", ""isShared"": true },
            { ""tag"": ""values"", ""type"": ""PropertyValues"", ""uri"": ""vals.json"", ""isShared"": true },
            { ""tag"": ""ids"", ""type"": ""PropertyIDs"", ""uri"": ""ids.json"", ""isShared"": true }
          ]
        },
        ""views"": { """ + ViewId + @""": { ""role"": ""graphics"", ""mime"": ""application/autodesk-otg"", ""urn"": """ + ViewId + @"/otg_model.json"" } }
    } }
  ]
}";

        public static OtgService WithManifest() => new OtgService().Add("modeldata/manifest/" + EncodedUrn, Manifest);
    }
}
