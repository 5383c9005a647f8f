/*
 * Reads model property data from binary and JSON streams. Binary streams of four-byte integers are
 * read until end of stream, either lazily as ids or eagerly as a list of offsets. JSON arrays are
 * streamed one element at a time through System.Text.Json with 1 KB buffers, using custom
 * converters for attributes and values. An attribute-value stream is copied whole into a byte
 * array and combined with a list of offsets to build a property lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Autodesk.Otg.Client.Converters;
using Autodesk.Otg.Client.Entities.Properties;

namespace Autodesk.Otg.Client.Internal.Properties
{
    internal static class PropertyResourceReader
    {
        /// <summary>
        /// This size is shared by the JSON deserializer buffers and the stream copy.
        /// </summary>
        private const int BUFFER_SIZE = 1024; // 1KB

        /// <summary>
        /// The sequence is lazy and the reader is not disposed here, so the caller owns the reader
        /// and its stream.
        /// </summary>
        public static IEnumerable<uint> GetRawOtgIds(this BinaryReader binaryReader)
        {
            while (true)
            {
                uint result;
                try
                {
                    // Each four bytes are read as a signed int and then cast, so bytes that read
                    // as -1 become 4294967295 under the default unchecked conversion.
                    result = (uint)binaryReader.ReadInt32();
                }
                catch (EndOfStreamException)
                {
                    // A trailing fragment shorter than four bytes also throws
                    // EndOfStreamException, so those bytes are dropped silently.
                    break;
                }

                yield return result;
            }
        }

        public static async IAsyncEnumerable<OtgPropertyAttribute> GetPropertyAttributes(
            Task<Stream> jsonStream,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token)
        {
            // The stream task is awaited only when enumeration begins, and the stream is disposed
            // when the enumeration ends.
            using var stream = await jsonStream;
            // Elements of the top-level JSON array are yielded as each is parsed, so the whole
            // document is never held in memory at once.
            await foreach (var attribute in JsonSerializer.DeserializeAsyncEnumerable<OtgPropertyAttribute>(
                stream,
                new JsonSerializerOptions
                {
                    DefaultBufferSize = BUFFER_SIZE,
                    Converters = { new OtgPropertiesAttributeConverter() }
                },
                token))
            {
                yield return attribute;
            }
        }

        public static async IAsyncEnumerable<OtgPropertyValue> GetPropertyValues(
            Task<Stream> jsonStream,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token)
        {
            using var stream = await jsonStream;
            await foreach (var value in JsonSerializer.DeserializeAsyncEnumerable<OtgPropertyValue>(
                stream,
                new JsonSerializerOptions
                {
                    DefaultBufferSize = BUFFER_SIZE,
                    Converters = { new OtgPropertiesValuesConverter() }
                },
                token))
            {
                yield return value;
            }
        }

        public static async IAsyncEnumerable<string> GetExternalIds(
            Task<Stream> jsonStream,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token)
        {
            using var stream = await jsonStream;
            // No converter is given here, so each array element must be a JSON string; null
            // elements come through as null.
            await foreach (var id in JsonSerializer.DeserializeAsyncEnumerable<string>(
                stream,
                new JsonSerializerOptions
                {
                    DefaultBufferSize = BUFFER_SIZE,
                },
                token))
            {
                yield return id;
            }
        }

        public static async Task<IOtgPropertyLookup> GetObjectPropertiesLookup(this Stream attributeValueBuffer, IReadOnlyList<int> attributeValueOffsets, CancellationToken token)
        {
            byte[] buffer;
            using (MemoryStream ms = new MemoryStream())
            {
                // The lookup takes a byte array, so everything left in the source stream is
                // buffered in memory. The source stream itself is not disposed here.
                await attributeValueBuffer.CopyToAsync(ms, BUFFER_SIZE, token).ConfigureAwait(false);
                buffer = ms.ToArray();
            }

            return new OtgPropertyLookup(
                buffer,
                attributeValueOffsets);
        }

        public static IReadOnlyList<int> GetPropertyAttributeValueOffsets(this Stream stream)
        {
            // Without leaveOpen, disposing the BinaryReader also disposes the given stream.
            using var br = new BinaryReader(stream);
            var indexes = new List<int>();
            while (true)
            {
                try
                {
                    // Unlike GetRawOtgIds, offsets are read eagerly into a list; an empty stream
                    // yields an empty list.
                    indexes.Add(br.ReadInt32());
                }
                catch (EndOfStreamException)
                {
                    break;
                }
            }

            return indexes;
        }
    }
}
