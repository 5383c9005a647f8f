/*
 * Per-object property lookup over the attribute-value buffer. The buffer holds little-endian int32
 * pairs (attribute index, value index); offsets[objectId] is the index of the object's first pair,
 * and its pairs run up to the next object's first pair, or to the end of the buffer for the last.
 */
using System;
using System.Collections.Generic;
using Autodesk.Otg.Client.Entities.Properties;

namespace Autodesk.Otg.Client.Internal.Properties
{
    internal sealed class OtgPropertyLookup : IOtgPropertyLookup
    {
        private const int PairSize = 2 * sizeof(int);

        private readonly byte[] _buffer;
        private readonly IReadOnlyList<int> _offsets;

        public OtgPropertyLookup(byte[] buffer, IReadOnlyList<int> offsets)
        {
            _buffer = buffer;
            _offsets = offsets;
        }

        /// <summary>
        /// An object id outside the offsets gives no pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> GetAttributeValueIndices(uint objectId)
        {
            if (objectId >= _offsets.Count)
            {
                yield break;
            }

            var end = objectId + 1 < _offsets.Count ? _offsets[(int)objectId + 1] : _buffer.Length / PairSize;
            for (var pair = _offsets[(int)objectId]; pair < end; pair++)
            {
                yield return new KeyValuePair<int, int>(
                    BitConverter.ToInt32(_buffer, pair * PairSize),
                    BitConverter.ToInt32(_buffer, pair * PairSize + sizeof(int)));
            }
        }

        public IEnumerable<KeyValuePair<OtgPropertyAttribute, OtgPropertyValue>> GetProperties(
            IReadOnlyList<OtgPropertyAttribute> propertyAttributes,
            IReadOnlyList<OtgPropertyValue> propertyValues, uint objectId)
        {
            foreach (var indices in GetAttributeValueIndices(objectId))
            {
                yield return new KeyValuePair<OtgPropertyAttribute, OtgPropertyValue>(
                    propertyAttributes[indices.Key], propertyValues[indices.Value]);
            }
        }
    }
}
