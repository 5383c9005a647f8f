/*
 * Value equality for two mutable strings: the object overload casts and defers to the typed
 * Equals, and GetHashCode hashes those same strings.
 */
using System;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class ModelIdentifier : IEquatable<ModelIdentifier>
    {
        public string LineageUrn { get; set; }
        public string ViewableName { get; set; }

        public bool Equals(ModelIdentifier other)
        {
            if (other == null) return false;
            // Ordinal, case-sensitive comparison, where two nulls count as equal.
            return LineageUrn == other.LineageUrn && ViewableName == other.ViewableName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModelIdentifier);
        }

        public override int GetHashCode()
        {
            // Changing either property after insertion into a hashed collection breaks lookups.
            return (LineageUrn, ViewableName).GetHashCode();
        }
    }
}
