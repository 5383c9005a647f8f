using System;

namespace Pelvotor.Nwi.Common
{
    /// <summary>
    /// Represents data about a particular version of a cloud NWF.
    /// </summary>
    [Serializable]
    public class CloudNwfVersion
    {
        /// <summary>
        /// Version number of the cloud NWF.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// URL where the cloud NWF version can be downloaded.
        /// </summary>
        public Uri DownloadUrl { get; set; }

        /// <summary>
        /// Date the version was saved in cloud.
        /// </summary>
        public DateTimeOffset CreatedTimestamp { get; set; }

        /// <summary>
        /// File format version.
        /// </summary>
        public int? FileFormatVersion { get; set; }
    }
}
