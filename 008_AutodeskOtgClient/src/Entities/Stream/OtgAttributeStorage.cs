using System.Diagnostics;

namespace Autodesk.Otg.Client.Entities.Stream
{
    [DebuggerDisplay("Name = {Name}, Size = {SizeMarshaled}, Type = {TypeMarshaled}, Normalize = {NormalizeMarshaled}, ItemOffset = {ItemOffsetMarshaled}, ItemStride = {ItemStrideMarshaled}")]
    public struct OtgAttributeStorage
    {
        /// <summary>
        /// Identifies the semantic of this attribute.
        /// </summary>
        public OtgAttributeName Name;
       
        /// <summary>
        /// Describes the number of components and their data type of the attribute.
        /// The upper nibble (4 bits) represents the type of number used to encode the attribute.
        /// The lower nibble (4 bits) represents the number of components in the attribute,
        /// values must be in the range [1..4].
        /// </summary>
        public byte Type;
       
        /// <summary>
        /// (4-Byte units) The buffer is divided into sets of attributes. Some buffers will have
        /// more attributes than others. This field controls which buffer under a given
        /// attribute name.
        /// </summary>
        public byte ItemOffset;
       
        /// <summary>
        /// (4-Byte units) The step between items within a buffer. Some buffers have more
        /// attributes per set than others, the ItemOffset field skips the first n attributes,
        /// while this controls the number of bytes in each set.
        /// </summary>
        public byte ItemStride;
        
       /// <summary>
       /// The buffers index of this attribute, in most cases that is 0.
       /// This means the encoder didnt perform any re-ordering or interleaving of buffers.
       /// </summary>
        public byte BufferIndex;

        public int SizeMarshaled
        {
            get => Type & 0xF;
            set => Type = (byte)((byte)TypeMarshaled << 4 | value & 0x0F);
        }

        public OtgAttributeType TypeMarshaled
        {
            get => (OtgAttributeType) ((Type & 0xF0) >> 4);
            set => Type = (byte)((byte)value << 4 | SizeMarshaled & 0x0F);
        }

        /// <summary>
        /// Attributes that are normalized and the corresponding unnormalized type are equivalent
        /// on disk, but some loaders require special hardware constructs to be able to read and
        /// store these types of data in memory. The NormalizeMarshaled field allows the reader
        /// to hint to the loader if that is necessary.
        /// For geometry stored with GPU interleaving (where each attribute word is 4 byte
        /// aligned) this can also be used to hint to the GPU driver how it is packed.
        /// </summary>
        public bool NormalizeMarshaled =>
            TypeMarshaled == OtgAttributeType.ByteNorm
            || TypeMarshaled == OtgAttributeType.ShortNorm
            || TypeMarshaled == OtgAttributeType.UByteNorm
            || TypeMarshaled == OtgAttributeType.UShortNorm;

        public int ItemOffsetMarshaled
        {
            get => ItemOffset * 4;
            set => ItemOffset = (byte) (value / 4);
        }

        public int ItemStrideMarshaled
        {
            get => ItemStride * 4;
            set => ItemStride = (byte) (value / 4);
        }
    }
}
