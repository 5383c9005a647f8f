/*
 * Holds viewable metadata bound from JSON by property name, with TransformMarshaled turning the
 * flat transform array into a matrix for callers.
 */
using System;
using System.Text.Json.Serialization;
using Autodesk.Extensions.Numerics.Vectors;

namespace Autodesk.Otg.Client.Entities.Viewable
{
    /// <summary>
    /// Represents viewable metadata
    /// </summary>
    public sealed class ViewableInfo
    {
        [JsonPropertyName("guid")]
        public string ViewableGuid { get; set; }

        [JsonPropertyName("origin")]
        public double[] Origin { get; set; } = Array.Empty<double>();

        [JsonPropertyName("transform")]
        public double[] Transform { get; set; } = Array.Empty<double>();

        [JsonIgnore]
        public Matrix4x4d TransformMarshaled
        {
            get
            {
                // Transform is read row by row: entries 0-3 fill M11..M14, entries 4-7 fill the
                // second row, and so on, so entry 13 lands in M42. The array needs at least 16
                // entries, and with the empty default the first index access throws. Entries
                // beyond 16 are ignored.
                var m = Matrix4x4d.Identity;
                m.M11 = Transform[0];
                m.M12 = Transform[1];
                m.M13 = Transform[2];
                m.M14 = Transform[3];
                m.M21 = Transform[4];
                m.M22 = Transform[5];
                m.M23 = Transform[6];
                m.M24 = Transform[7];
                m.M31 = Transform[8];
                m.M32 = Transform[9];
                m.M33 = Transform[10];
                m.M34 = Transform[11];
                m.M41 = Transform[12];
                m.M42 = Transform[13];
                m.M43 = Transform[14];
                m.M44 = Transform[15];
                return m;
            }
        }

        [JsonPropertyName("units")]
        public string Units { get; set; }

        [JsonPropertyName("viewbox")]
        public double[] Viewbox { get; set; } = Array.Empty<double>();
    }
}
