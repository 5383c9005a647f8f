using System;
using System.Web;

namespace Pelvotor.Nwi.Common
{
    /// <summary>
    /// Represents an NWF aggregate, backed by Cloud.
    /// </summary>
    [Serializable]
    public class AggregateUrl
    {
        private static readonly char[] TRIM_CHARS = new char[] { '/' };

        /// <summary>
        /// Domain for the API
        /// </summary>
        public Host Host { get; set; }

        /// <summary>
        /// Unified account id
        /// </summary>
        public Guid AccountId { get; set; }
        
        /// <summary>
        /// BIM360 Project Id (Apigee)
        /// </summary>
        public Guid ProjectId { get; set; }
        
        /// <summary>
        /// BIM360 folder URN that maps to a 'Models' folder.
        /// </summary>
        public string FolderUrn { get; set; }

        /// <summary>
        /// NWF aggregate id.
        /// </summary>
        public Guid AggregateId { get; set; }

        /// <summary>
        /// Name of the NWF file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Strips every ".nwfacc" found in the name, not only a trailing one. This throws if
        /// FileName is null.
        /// </summary>
        public string DisplayName => FileName.Replace(".nwfacc", "");

        /// <summary>
        /// Create the URL from the associated model Ids
        /// </summary>
        public override string ToString()
        {
            return "nwacc://" +
                "adsk/" +
                "v1/" +
                $"region/{UrlUtils.REGION_PLACEHOLDER}/" +
                $"account/{this.AccountId}/" +
                $"project/{this.ProjectId}/" +
                $"folder/{this.FolderUrn}/" +
                $"aggregate/{this.AggregateId}/" +
                $"{Uri.EscapeDataString(this.FileName)}";
        }

        /// <summary>
        /// Check if a uri follows the strict ".../account/&lt;id&gt;/folder/&lt;folderId&gt;/aggregate/&lt;aggregateId&gt;/ABC.nwfacc" format.
        /// </summary>
        /// <param name="url"></param>
        /// <exception cref="ArgumentException"></exception>
        /// <returns>Instance of AggregateUrl</returns>
        public static AggregateUrl Parse(string url)
        {
            // Throws UriFormatException on malformed input and ArgumentNullException on null;
            // TryParse catches both.
            Uri uri = new Uri(url);
            UrlUtils.Verify(String.Equals("nwacc", uri.Scheme, StringComparison.OrdinalIgnoreCase));
            AggregateUrl createdUrn = new AggregateUrl();
            // Host is not encoded in the link, so a parsed aggregate is always Production.
            createdUrn.Host = Host.Production;
            // 13 segments: "/", "v1/", "region/", the region value, then tag and value pairs for
            // account, project, folder and aggregate, and finally the file name.
            UrlUtils.Verify(13 == uri.Segments.Length, "Invalid number of segments");
            UrlUtils.Verify(String.Equals("adsk", uri.Authority), "Invalid authority");
            UrlUtils.Verify(String.Equals("/", uri.Segments[0], StringComparison.Ordinal), "Invalid initial segment");
            UrlUtils.Verify(String.Equals("v1/", uri.Segments[1], StringComparison.Ordinal), "Invalid version");
            UrlUtils.Verify(String.Equals("region/", uri.Segments[2], StringComparison.Ordinal), "Invalid region tag");
            UrlUtils.Verify(String.Equals("account/", uri.Segments[4], StringComparison.Ordinal), "Invalid account tag");
            createdUrn.AccountId = Guid.Parse(uri.Segments[5].TrimEnd(TRIM_CHARS));
            UrlUtils.Verify(String.Equals("project/", uri.Segments[6], StringComparison.Ordinal), "Invalid project tag");
            createdUrn.ProjectId = Guid.Parse(uri.Segments[7].TrimEnd(TRIM_CHARS));
            UrlUtils.Verify(String.Equals("folder/", uri.Segments[8], StringComparison.Ordinal), "Invalid folder tag");
            createdUrn.FolderUrn = uri.Segments[9].TrimEnd(TRIM_CHARS);
            UrlUtils.Verify(String.Equals("aggregate/", uri.Segments[10], StringComparison.Ordinal), "Invalid aggregate tag");
            createdUrn.AggregateId = Guid.Parse(uri.Segments[11].TrimEnd(TRIM_CHARS));
            // The file segment is unescaped to undo the EscapeDataString in ToString.
            createdUrn.FileName = Uri.UnescapeDataString(uri.Segments[12]);
            return createdUrn;
        }

        /// <summary>
        /// Perform the <see cref="Parse(string)"/> same task, but handle possible exceptions
        /// and return <see langword="true"/>/<see langword="false"/>.
        /// </summary>
        /// <param name="url">potentially valid URL</param>
        /// <param name="result">result or <see langword="null"/> if failed</param>
        /// <returns><see langword="true"/> if valid/parsed</returns>
        public static bool TryParse(string url, out AggregateUrl result)
        {
            try
            {
                result = Parse(url);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Equality uses AggregateId only, and so does GetHashCode, so hash-based collections
        /// treat equal links as the same key.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AggregateUrl url && url.AggregateId == AggregateId;
        }

        public override int GetHashCode()
        {
            return AggregateId.GetHashCode();
        }
    }
}
