using System.Numerics;

namespace Autodesk.Otg.Client.Entities.Stream
{
    public struct OtgBoundingBox
    {
        /// <summary>
        /// The minimum X, Y and Z bounding box coordinates.
        /// </summary>
        public Vector3 Min;

        /// <summary>
        /// The maximum X, Y and Z bounding box coordinates.
        /// </summary>
        public Vector3 Max;

        /// <summary>
        /// The upper byte (8 bits) represents the bounding box flags. The lower 24 bits
        /// represent the number of polygons within the chunk data, values must range from [0..16777215].
        /// </summary>
        public uint Flags;

        public OtgBoundingBoxFlags FlagsMarshaled => (OtgBoundingBoxFlags)(Flags >> 24);

        /// <summary>
        ///  represent the number of polygons within the chunk data, values must range from [0..16777215].
        /// </summary>
        public uint PolygonCountMarshaled => Flags & 0xFFFFFF;
    }
}
