/*
 * Pairs a 16-bit record size with a 16-bit version number.
 */
namespace Autodesk.Otg.Client.Internal
{
    internal struct OtgStreamHeader
    {
        public readonly ushort RecordSize;
        public readonly ushort Version;
    }
}
