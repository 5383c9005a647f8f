/*
 * Fixed-layout header at the start of each geometry stream: a four-character tag that IsValid
 * compares with ExpectedOtgHeader, then the geometry type and the buffer and attribute counts.
 */
using System.Linq;
using System.Runtime.InteropServices;

namespace Autodesk.Otg.Client.Entities.Stream
{
    internal struct OtgGeometryHeader
    {
        public static readonly char[] ExpectedOtgHeader = { 'O', 'T', 'G', '0' };

        public bool IsValid => OtgHeader.SequenceEqual(ExpectedOtgHeader);

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] OtgHeader;
        public OtgGeometryType GeometryType;
        public byte NumBuffers;
        public byte NumAttrs;
    }
}
