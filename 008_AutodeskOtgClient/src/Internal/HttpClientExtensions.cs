/*
 * Requests of OtgClient: every path is relative to the HttpClient's BaseAddress, and any
 * non-success status throws OtgClientException.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Otg.Client.Exceptions;

namespace Autodesk.Otg.Client.Internal
{
    /// <summary>
    /// Wraps HttpClient GET and DELETE calls. GetStream is the only place a GET is sent and its
    /// status checked, and every reader here goes through it. The object readers deserialize the
    /// body with one of three shared JSON option sets, and GetOtgStream decodes a binary header
    /// followed by fixed-size records. A stream returned by GetStream or GetJsonStream must be
    /// disposed by the caller.
    /// </summary>
    internal static class HttpClientExtensions
    {
        public static Task<Stream> GetJsonStream(this HttpClient client, string path, CancellationToken token)
        {
            return client.GetStream(path, token);
        }

        public static async Task<Stream> GetStream(this HttpClient client, string path, CancellationToken token)
        {
            // ResponseHeadersRead makes the call return once the headers arrive, so the body is
            // read from the network through the returned stream rather than buffered whole first.
            var response = await client.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new OtgClientException(response);
            }

            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public static Task<T> GetObject<T>(this HttpClient client, string path, CancellationToken token)
        {
            return client.GetObject<T>(path, OtgJsonSerializers.Default, token);
        }

        public static Task<T> GetObjectWithModel<T>(this HttpClient client, string path, CancellationToken token)
        {
            return client.GetObject<T>(path, OtgJsonSerializers.Model, token);
        }

        public static Task<T> GetObjectWithMaterials<T>(this HttpClient client, string path, CancellationToken token)
        {
            return client.GetObject<T>(path, OtgJsonSerializers.Materials, token);
        }

        private static async Task<T> GetObject<T>(this HttpClient client, string path, JsonSerializerOptions options, CancellationToken token)
        {
            // The using disposes the body stream as soon as deserialization finishes, since the
            // caller only gets the object.
            using var stream = await client.GetStream(path, token).ConfigureAwait(false);
            return await JsonSerializer.DeserializeAsync<T>(stream, options, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads an OtgStreamHeader, then records of its RecordSize bytes until the stream ends; each
        /// record is marshaled into one T from its first bytes.
        /// </summary>
        public static async Task<T[]> GetOtgStream<T>(this HttpClient client, string path, CancellationToken token)
            where T : struct
        {
            using var stream = await client.GetStream(path, token).ConfigureAwait(false);
            var header = stream.ReadStruct<OtgStreamHeader>();
            // The buffer is at least the marshaled size of T, so FromBytes never reads past it
            // when RecordSize is smaller. For example, with RecordSize 12 and a 16-byte T, the
            // last 4 bytes are never written and stay zero.
            var record = new byte[System.Math.Max(header.RecordSize, Marshal.SizeOf<T>())];
            var result = new List<T>();
            // A short final read ends the loop, and that partial record is dropped.
            while (stream.ReadFully(record, header.RecordSize) == header.RecordSize)
            {
                // Marshaling builds a new T from the buffer, so reusing the same buffer for each
                // record does not alter entries already added.
                result.Add(StreamExtensions.FromBytes<T>(record));
            }

            return result.ToArray();
        }

        public static async Task Delete(this HttpClient client, string path, CancellationToken token)
        {
            // The response is disposed right away because a delete needs only its status.
            using var response = await client.DeleteAsync(path, token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new OtgClientException(response);
            }
        }
    }
}
