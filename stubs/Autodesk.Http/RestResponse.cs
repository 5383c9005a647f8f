// Stand-in for the outside fluent REST library's responses (Autodesk.Http.RestResponse, Autodesk.Http.Fluent JsonResponse/StringResponse/StreamResponse).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace Autodesk.Http
{
    /// <summary>Status of an answer; also the base of answer bodies, so its members stay out of JSON.</summary>
    public class RestResponse
    {
        [JsonIgnore]
        public HttpStatusCode StatusCode { get; set; }

        [JsonIgnore]
        public string ReasonPhrase { get; set; }

        [JsonIgnore]
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        internal void SetStatus(HttpResponseMessage message)
        {
            StatusCode = message.StatusCode;
            ReasonPhrase = message.ReasonPhrase;
        }
    }
}

namespace Autodesk.Http.Fluent
{
    public class JsonResponse<T> : RestResponse
    {
        /// <summary>The parsed body; default when the answer failed.</summary>
        public T Body { get; set; }
    }

    public class StringResponse : RestResponse
    {
        public string Body { get; set; }
    }

    /// <summary>A streamed answer; disposing it closes the stream and the answer.</summary>
    public class StreamResponse : RestResponse, IDisposable
    {
        internal HttpResponseMessage Message { get; set; }

        public Stream Body { get; set; }

        public void Dispose()
        {
            Body?.Dispose();
            Message?.Dispose();
        }
    }

    public class FluentRestException : Exception
    {
        public FluentRestException(HttpResponseMessage response, string message) : base(message)
        {
            Response = response;
        }

        /// <summary>The failing answer, its content buffered.</summary>
        public HttpResponseMessage Response { get; }
    }
}
