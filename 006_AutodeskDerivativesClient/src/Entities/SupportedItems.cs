/*
 * A plain container for supported-format data: a list of file extensions plus string-keyed tables,
 * where FormatMapping maps each key to several values and every other table maps to one.
 */
using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Entities
{
    public class SupportedItems
    {
        public string[] Extensions { get; set; }

        public Dictionary<string, string> ChannelMapping { get; set; }

        public Dictionary<string, string[]> FormatMapping { get; set; }

        public Dictionary<string, string> RegExp { get; set; }

        public Dictionary<string, string> ThumbnailMapping { get; set; }

        public Dictionary<string, string> XrefMapping { get; set; }

        public Dictionary<string, string> MetadataMapping { get; set; }

        public Dictionary<string, string> SimulationMapping { get; set; }
    }
}
