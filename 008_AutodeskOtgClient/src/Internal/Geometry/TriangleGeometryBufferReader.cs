/*
 * Decodes triangle geometry one attribute item at a time: the base reader calls ReadAttribute for
 * each attribute of a buffer in turn until that buffer is exhausted. Once every index is in,
 * FinalizeGeometry undoes the delta encoding of the indices. Only the layouts this reader checks
 * for are accepted, and any other layout throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Internal.Geometry
{
    internal sealed class TriangleGeometryBufferReader : GeometryBufferReader<OtgTriangleGeometry>
    {
        /// <summary>
        /// Reverses the delta encoding applied to triangle indices by the geometry encoder.
        /// </summary>
        /// <param name="indexBuffer"> The buffer of 3 index tuples representing each triangle. </param>
        private static void DeltaDecodeIndexBuffer3(IList<int> indexBuffer)
        {
            if (indexBuffer.Count == 0)
                return;

            // The first triangle stores its first index as an absolute value and its other two
            // relative to that first index. Each later triangle's first index is stored relative
            // to the previous triangle's first index. Encoded values 2,1,3,1,2,4 decode to the
            // triangles 2,3,5 and 3,5,7.
            indexBuffer[1] += indexBuffer[0];
            indexBuffer[2] += indexBuffer[0];

            for (var i = 3; i < indexBuffer.Count; i += 3)
            {
                indexBuffer[i] += indexBuffer[i-3];
                indexBuffer[i+1] += indexBuffer[i];
                indexBuffer[i+2] += indexBuffer[i];
            }
        }

        protected override void FinalizeGeometry(OtgTriangleGeometry geometry)
        {
            // This runs only after all buffers are read, because decoding each triangle depends on
            // the decoded triangle before it.
            DeltaDecodeIndexBuffer3(geometry.Indexes);
        }

        internal override void ReadAttribute(OtgTriangleGeometry geometry, OtgAttributeStorage attribute, BinaryReader reader)
        {
            switch (attribute.Name)
            {
                case OtgAttributeName.Position:
                    if (attribute.TypeMarshaled != OtgAttributeType.Float || attribute.SizeMarshaled != 3)
                        throw new NotImplementedException($"Unable to read positions formatted as {attribute.TypeMarshaled} with a length of {attribute.SizeMarshaled}");
                    // Reads straight from the base stream, one 12-byte Vector3 per call.
                    // ItemOffset and ItemStride play no part here, and items are taken in
                    // sequence.
                    geometry.Vertices.Add(reader.BaseStream.ReadUnmanaged<Vector3>());
                    break;
                case OtgAttributeName.Normal:
                    if (attribute.TypeMarshaled != OtgAttributeType.UShortNorm || attribute.SizeMarshaled != 2)
                        throw new NotImplementedException($"Unable to read normals formatted as {attribute.TypeMarshaled} with a length of {attribute.SizeMarshaled}");
                    geometry.Normals.Add(reader.BaseStream.ReadUnmanaged<OtgPackedNormal>().Unpacked);
                    break;
                case OtgAttributeName.Index:
                    // The stored attribute type is passed on so the index width matches what was
                    // written; no format check is made for indices.
                    geometry.Indexes.Add(reader.ReadInteger(attribute.TypeMarshaled));
                    break;
                case OtgAttributeName.IndexEdges:
                    geometry.EdgeIndexes.Add(reader.ReadInteger(attribute.TypeMarshaled));
                    break;
                case OtgAttributeName.TextureUv:
                    if (attribute.TypeMarshaled != OtgAttributeType.Float || attribute.SizeMarshaled != 2)
                        throw new NotImplementedException($"Unable to read UVs formatted as {attribute.TypeMarshaled} with a length of {attribute.SizeMarshaled}");
                    geometry.UVs.Add(reader.BaseStream.ReadUnmanaged<Vector2>());
                    break;
                case OtgAttributeName.Color:
                    if (attribute.TypeMarshaled != OtgAttributeType.Float || attribute.SizeMarshaled != 3)
                        throw new NotImplementedException($"Unable to read vertex colours formatted as {attribute.TypeMarshaled} with a length of {attribute.SizeMarshaled}");
                    geometry.Colors.Add(reader.BaseStream.ReadUnmanaged<Vector3>());
                    break;
                // Unused attributes never reach this point, because GeometryResourceReader drops
                // them before reading.
                default:
                    throw new NotImplementedException($"Attribute {attribute.Name} is not yet supported");
            }
        }
    }
}
