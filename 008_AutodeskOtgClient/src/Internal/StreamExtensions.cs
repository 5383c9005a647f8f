/*
 * Binary reading and writing of OTG structures. Structs go through marshaling, so fixed arrays
 * declared with MarshalAs (the geometry header's magic, a hash's bytes) are laid out inline.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal
{
    internal static class StreamExtensions
    {
        /// <summary>
        /// Copies the rest of the stream into a MemoryStream positioned at its start.
        /// </summary>
        public static async Task<Stream> MakeSeekableAsync(this Stream stream)
        {
            var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
            memoryStream.Position = 0;
            return memoryStream;
        }

        public static T ReadStruct<T>(this Stream stream) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];
            if (stream.ReadFully(bytes, bytes.Length) != bytes.Length)
            {
                throw new EndOfStreamException();
            }

            return FromBytes<T>(bytes);
        }

        public static void WriteStruct<T>(this Stream stream, T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }

            stream.Write(bytes, 0, bytes.Length);
        }

        public static unsafe T ReadUnmanaged<T>(this Stream stream) where T : unmanaged
        {
            var bytes = new byte[sizeof(T)];
            if (stream.ReadFully(bytes, bytes.Length) != bytes.Length)
            {
                throw new EndOfStreamException();
            }

            return MemoryMarshal.Read<T>(bytes);
        }

        public static MemoryStream ReadMemoryStream(this Stream stream, long length)
        {
            var bytes = new byte[length];
            if (stream.ReadFully(bytes, bytes.Length) != bytes.Length)
            {
                throw new EndOfStreamException();
            }

            return new MemoryStream(bytes);
        }

        /// <summary>
        /// Reads an integer stored as the given attribute type, widened to int.
        /// </summary>
        public static int ReadInteger(this BinaryReader reader, OtgAttributeType type)
        {
            switch (type)
            {
                case OtgAttributeType.Byte: return reader.ReadSByte();
                case OtgAttributeType.UByte: return reader.ReadByte();
                case OtgAttributeType.Short: return reader.ReadInt16();
                case OtgAttributeType.UShort: return reader.ReadUInt16();
                case OtgAttributeType.Int: return reader.ReadInt32();
                case OtgAttributeType.UInt: return (int)reader.ReadUInt32();
                default: throw new NotImplementedException($"Unable to read integers formatted as {type}");
            }
        }

        /// <summary>
        /// Reads until count bytes are in the buffer or the stream ends; returns how many were read.
        /// </summary>
        internal static int ReadFully(this Stream stream, byte[] buffer, int count)
        {
            var total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            return total;
        }

        internal static T FromBytes<T>(byte[] bytes) where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
