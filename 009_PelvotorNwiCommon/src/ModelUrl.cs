/*
 * Converts a model's account, project, container, model set, lineage and viewable identifiers to
 * and from two URL forms. The nwbim360 form sits on an API host, carries the lineage and name
 * base64url-encoded, and adds a query string. The nwacc form uses authority "adsk" and
 * percent-escapes its names. ToString emits the nwbim360 form and ToAccUrl the nwacc form. The
 * TryFrom methods choose a parser by scheme. Each parser checks the fixed segment keys in order,
 * parses the GUID segments and throws on the first mismatch, and the Try wrappers turn that into
 * false.
 */
using System;
using System.Web;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class ModelUrl
    {
        const string TYPE = "type";
        const string TRUE = "true";
        const string FALSE = "false";
        const string BIM360_SCHEME = "nwbim360";
        const string EXPLICIT = "explicit";
        const string VIEW_ID = "viewId";
        const string SVF_EXTENSION = ".svf";
        const string SEG_KEY_0 = "/";
        const string SEG_KEY_COORD = "coord/";
        const string SEG_KEY_V1 = "v1/";
        const string SEG_KEY_REGION = "region/";
        const string SEG_KEY_ACCOUNT = "account/";
        const string SEG_KEY_PROJECT = "project/";
        const string SEG_KEY_CONTAINER = "container/";
        const string SEG_KEY_MODEL_SET = "modelset/";
        const string SEG_KEY_MODEL = "model/";
        const string SEG_KEY_NAME = "name/";
        const string APIGEE_HOST_PRODUCTION = "developer.api.autodesk.com";
        const string APIGEE_HOST_STAGING = "developer-stg.api.autodesk.com";
        /// <summary>
        /// A well-formed nwbim360 path splits into 17 Uri.Segments: the root "/", then "coord/" and
        /// "v1/", then seven key/value pairs (region, account, project, container, modelset, model,
        /// name).
        /// </summary>
        const int SEG_COUNT = 17;
        /// <summary>
        /// Uri.Segments keeps the trailing '/' on every segment but the last, so value segments are
        /// trimmed with this before they are parsed.
        /// </summary>
        private static readonly char[] TRIM_CHARS = new char[] { '/' };

        //ACC URL keys
        const string ACC_SCHEME = "nwacc";
        /// <summary>
        /// Checked as 12 + 3 = 15 segments: the root "/", "v1/", six key/value pairs (region,
        /// account, project, modelset, lineage, viewable) and the trailing file name.
        /// </summary>
        const int ACC_SEG_COUNT = 12;
        const string SEG_KEY_LINEAGE = "lineage/";
        const string SEG_KEY_VIEWABLE = "viewable/";

        /// <summary>
        /// Domain of API on which the model resides.
        /// </summary>
        public Host Host { get; set; }

        /// <summary>
        /// Unified account id
        /// </summary>
        public Guid Account { get; set; }

        /// <summary>
        /// BIM360 Project Id (Apigee)
        /// </summary>
        public Guid Project { get; set; }

        /// <summary>
        /// BIM360 Container Id
        /// </summary>
        public Guid Container { get; set; }

        /// <summary>
        /// BIM360 ModelSet Id
        /// </summary>
        public Guid ModelSet { get; set; }

        /// <summary>
        /// BIM360 LineageUrn of the model
        /// </summary>
        public string LineageUrn { get; set; }

        /// <summary>
        /// BIM360 Name of the Viewable
        /// </summary>
        public string ViewableName { get; set; }

        /// <summary>
        /// Docunment Name of the model
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Forge Viewable selected.
        /// </summary>
        public Guid? ViewId { get; set; }

        /// <summary>
        /// If the URL is explicit.
        /// </summary>
        public bool IsExplicit { get; set; }

        /// <summary>
        /// A null or blank FileName is returned unchanged; otherwise every ".svf" occurrence is
        /// removed, e.g. "Tower.svf" gives "Tower". After FromBim360Url, FileName holds the
        /// still-encoded name segment, so the result is that encoded text.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FileName))
                {
                    return FileName;
                }
                return FileName.Replace(SVF_EXTENSION, "");
            }
        }

        /// <summary>
        /// Always the nwbim360 form, so a string from ToString goes back through the nwbim360
        /// parser in TryFromUrl.
        /// </summary>
        public override string ToString()
        {
            return ToBim360Url();
        }

        /// <summary>
        /// Returns false without parsing for null or any other scheme. Parse failures of the four
        /// listed exception types become false with a null result; any other exception propagates.
        /// </summary>
        public static bool TryFromBim360Url(Uri url, out ModelUrl mcSvfUrl)
        {
            if (url == null || !url.Scheme.Equals(BIM360_SCHEME, StringComparison.OrdinalIgnoreCase))
            {
                mcSvfUrl = null;
                return false;
            }
            try
            {
                mcSvfUrl = FromBim360Url(url);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is UriFormatException || ex is ArgumentException || ex is FormatException)
            {
                mcSvfUrl = null;
                return false;
            }
        }

        /// <summary>
        /// Same guard as the nwbim360 variant, but for the nwacc scheme. The null check here is
        /// what keeps FromAccUrl, which has no null check of its own, from receiving null.
        /// </summary>
        public static bool TryFromAccUrl(Uri url, out ModelUrl mcSvfUrl)
        {
            if (url == null || !url.Scheme.Equals(ACC_SCHEME, StringComparison.OrdinalIgnoreCase))
            {
                mcSvfUrl = null;
                return false;
            }
            try
            {
                mcSvfUrl = FromAccUrl(url);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is UriFormatException || ex is ArgumentException || ex is FormatException)
            {
                mcSvfUrl = null;
                return false;
            }
        }

        /// <summary>
        /// Each Try method rejects a foreign scheme before parsing, so at most one of the two
        /// parsers actually runs on a given URI.
        /// </summary>
        public static bool TryFromUrl(Uri uri, out ModelUrl mcSvfUrl)
        {
            return TryFromBim360Url(uri, out mcSvfUrl) || TryFromAccUrl(uri, out mcSvfUrl);
        }

        /// <summary>
        /// new Uri throws on null or on a string that isn't an absolute URI. The catch-all turns
        /// that, and anything the parsers let through, into false with a null result.
        /// </summary>
        public static bool TryFromUrl(string url, out ModelUrl mcSvfUrl)
        {
            try
            {
                Uri uri = new Uri(url);
                return TryFromUrl(uri, out mcSvfUrl) || TryFromAccUrl(uri, out mcSvfUrl);
            }
            catch
            {
                mcSvfUrl = null;
                return false;
            }
        }

        /// <summary>
        /// Parses only to learn whether parsing succeeds; the parsed value is discarded.
        /// </summary>
        public static bool IsValid(string url)
        {
            ModelUrl _;
            return TryFromUrl(url, out _);
        }

        /// <summary>
        /// Create the URL from the associated model Ids.
        /// </summary>
        private string ToBim360Url()
        {
            // Builds the 17-segment path that FromBim360Url checks, with the region value always
            // the placeholder. Lineage and viewable name are base64url-encoded, so a '/' or ':'
            // inside them can't add segments or need escaping.
            string path =
            $"{SEG_KEY_COORD}" +
            $"{SEG_KEY_V1}" +
            $"{SEG_KEY_REGION}{UrlUtils.REGION_PLACEHOLDER}/" +
            $"{SEG_KEY_ACCOUNT}{this.Account}/" +
            $"{SEG_KEY_PROJECT}{this.Project}/" +
            $"{SEG_KEY_CONTAINER}{this.Container}/" +
            $"{SEG_KEY_MODEL_SET}{this.ModelSet}/" +
            $"{SEG_KEY_MODEL}{this.LineageUrn.SafeUrlEncode_RFC6920()}/" +
            $"{SEG_KEY_NAME}{this.ViewableName.SafeUrlEncode_RFC6920()}{SVF_EXTENSION}";
            // Query order is viewId, then explicit, then type, which is always present. The
            // ternary adds '&' only once something is already in the query. With a ViewId and
            // IsExplicit set the result is "viewId=<guid>&explicit=true&type=.svf"; with neither
            // it is just "type=.svf".
            string query = string.Empty;
            if (this.ViewId != null)
            {
                query += ((string.IsNullOrEmpty(query) ? "" : "&") + $"{VIEW_ID}=" + Uri.EscapeDataString(this.ViewId.Value.ToString()));
            }
            if (this.IsExplicit)
            {
                query += ((string.IsNullOrEmpty(query) ? "" : "&") + $"{EXPLICIT}={TRUE}");
            }
            query += ((string.IsNullOrEmpty(query) ? "" : "&") + $"{TYPE}={SVF_EXTENSION}");
            // Host.Production maps to the production API host, and any other Host value maps to
            // the staging host.
            return (new UriBuilder
            {
                Scheme = BIM360_SCHEME,
                Host = (Host == Host.Production ? APIGEE_HOST_PRODUCTION : APIGEE_HOST_STAGING),
                Path = path,
                Query = query
            }).Uri.ToString();
        }

        /// <summary>
        /// Emits the 15-segment nwacc form. LineageUrn is written as is, while ViewableName and
        /// FileName are percent-escaped. Container, ViewId, IsExplicit and Host are not written;
        /// FromAccUrl rebuilds them as the project id, null, true and Production.
        /// </summary>
        public string ToAccUrl()
        {
            return
                $"nwacc://" +
                $"adsk/" +
                $"v1/" +
                $"region/{UrlUtils.REGION_PLACEHOLDER}/" +
                $"account/{this.Account}/" +
                $"project/{this.Project}/" +
                $"modelset/{this.ModelSet}/" +
                $"lineage/{this.LineageUrn}/" +
                $"viewable/{Uri.EscapeDataString(this.ViewableName)}/" +
                $"{Uri.EscapeDataString(this.FileName)}";
        }

        /// <summary>
        /// Checks the scheme, maps the host, validates every fixed segment key, decodes the values
        /// and then validates the query. It throws ArgumentException on a structural mismatch and
        /// FormatException on a bad GUID or bad base64url.
        /// </summary>
        private static ModelUrl FromBim360Url(Uri uri)
        {
            if (null == uri)
            {
                throw new ArgumentNullException();
            }
            Verify(string.Equals(BIM360_SCHEME, uri.Scheme, StringComparison.OrdinalIgnoreCase));
            ModelUrl createdUrn = new ModelUrl();
            // Lower-casing makes the host match case-insensitive. Only the two API host constants
            // are accepted.
            switch (uri.Host.ToLowerInvariant()) {
                case APIGEE_HOST_PRODUCTION:
                    createdUrn.Host = Host.Production;
                    break;
                case APIGEE_HOST_STAGING:
                    createdUrn.Host = Host.Staging;
                    break;
                default:
                    Verify( false, "Invalid host");
                    break;
            }
            // The count is checked before any indexing, so indexes 0 to 16 below are in range.
            Verify( SEG_COUNT == uri.Segments.Length, "Invalid number of segments");
            Verify( string.Equals(SEG_KEY_0, uri.Segments[0], StringComparison.Ordinal), "Invalid initial segment");
            Verify( string.Equals(SEG_KEY_COORD, uri.Segments[1], StringComparison.Ordinal), "Invalid coord segment");
            Verify( string.Equals(SEG_KEY_V1, uri.Segments[2], StringComparison.Ordinal), "Invalid version");
            Verify( string.Equals(SEG_KEY_REGION, uri.Segments[3], StringComparison.Ordinal), "Invalid region tag");
            // Segment 4, the region value, is never compared, so any region text is accepted.
            Verify( string.Equals(SEG_KEY_ACCOUNT, uri.Segments[5], StringComparison.Ordinal), "Invalid account tag");
            createdUrn.Account = Guid.Parse(uri.Segments[6].TrimEnd(TRIM_CHARS));
            Verify( string.Equals(SEG_KEY_PROJECT, uri.Segments[7], StringComparison.Ordinal), "Invalid project tag");
            createdUrn.Project = Guid.Parse(uri.Segments[8].TrimEnd(TRIM_CHARS));
            Verify( string.Equals(SEG_KEY_CONTAINER, uri.Segments[9], StringComparison.Ordinal), "Invalid container tag");
            createdUrn.Container = Guid.Parse(uri.Segments[10].TrimEnd(TRIM_CHARS));
            Verify( string.Equals(SEG_KEY_MODEL_SET, uri.Segments[11], StringComparison.Ordinal), "Invalid modelset tag");
            createdUrn.ModelSet = Guid.Parse(uri.Segments[12].TrimEnd(TRIM_CHARS));
            Verify( string.Equals(SEG_KEY_MODEL, uri.Segments[13], StringComparison.Ordinal), "Invalid model tag");
            // The trimmed segment must be valid base64url; otherwise decoding throws
            // FormatException.
            createdUrn.LineageUrn = uri.Segments[14].TrimEnd(TRIM_CHARS).SafeUrlDecode_RFC6920();
            Verify( string.Equals(SEG_KEY_NAME, uri.Segments[15], StringComparison.Ordinal), "Invalid name tag");
            string nameSeg = uri.Segments[16];
            // The name segment must end in ".svf" before the 4-character extension can be cut off.
            if (!nameSeg.EndsWith(SVF_EXTENSION))
            {
                Verify( false, "Missing .svf extension on name");
            }
            // ViewableName is the decoded text before ".svf", while FileName keeps the raw
            // segment, still encoded and with its extension.
            createdUrn.ViewableName = nameSeg.Substring(0, (nameSeg.Length - SVF_EXTENSION.Length)).SafeUrlDecode_RFC6920();
            createdUrn.FileName = nameSeg;
            // If viewId is absent, ViewId is null; if it is present but not a GUID, Guid.Parse
            // throws FormatException.
            createdUrn.ViewId =
                (null != HttpUtility.ParseQueryString(uri.Query).Get(VIEW_ID)) ?
                Guid.Parse(HttpUtility.ParseQueryString(uri.Query).Get(VIEW_ID))
                : (Guid?)null;
            // The comparison is case-sensitive: "true" sets the flag, "false" or an absent key
            // clears it, and anything else, such as "TRUE" or "1", throws.
            switch(HttpUtility.ParseQueryString(uri.Query).Get(EXPLICIT))
            {
                case TRUE:
                    createdUrn.IsExplicit = true;
                    break;
                case FALSE:
                case null:
                    createdUrn.IsExplicit = false;
                    break;
                default:
                    Verify( false, "Invalid explicit flag");
                    break;
            }
            // The type parameter must be exactly ".svf", matching what ToBim360Url always appends.
            if (HttpUtility.ParseQueryString(uri.Query).Get(TYPE) != SVF_EXTENSION)
            {
                Verify( false, "Missing type=.svf");
            }
            return createdUrn;
        }

        /// <summary>
        /// The Host is always Production, because the nwacc form carries no host choice.
        /// </summary>
        private static ModelUrl FromAccUrl(Uri uri)
        {
            Verify(String.Equals(ACC_SCHEME, uri.Scheme, StringComparison.OrdinalIgnoreCase));
            ModelUrl createdUrn = new ModelUrl();
            createdUrn.Host = Host.Production;
            // The count is checked before indexing, so indexes 0 to 14 below are in range.
            UrlUtils.Verify(ACC_SEG_COUNT + 3 == uri.Segments.Length, "Invalid number of segments");
            // The authority must equal "adsk" as an ordinal comparison. As with nwbim360, the
            // region value in segment 3 is never compared.
            UrlUtils.Verify(String.Equals("adsk", uri.Authority), "Invalid authority");
            UrlUtils.Verify(String.Equals("/", uri.Segments[0], StringComparison.Ordinal), "Invalid initial segment");
            UrlUtils.Verify(String.Equals(SEG_KEY_V1, uri.Segments[1], StringComparison.Ordinal), "Invalid version");
            UrlUtils.Verify(String.Equals(SEG_KEY_REGION, uri.Segments[2], StringComparison.Ordinal), "Invalid region tag");
            UrlUtils.Verify(String.Equals(SEG_KEY_ACCOUNT, uri.Segments[4], StringComparison.Ordinal), "Invalid account tag");
            createdUrn.Account = Guid.Parse(uri.Segments[5].TrimEnd(TRIM_CHARS));
            UrlUtils.Verify(String.Equals(SEG_KEY_PROJECT, uri.Segments[6], StringComparison.Ordinal), "Invalid project tag");
            createdUrn.Project = Guid.Parse(uri.Segments[7].TrimEnd(TRIM_CHARS));
            // The nwacc form has no container segment, so Container copies the project id.
            createdUrn.Container = createdUrn.Project;
            UrlUtils.Verify(String.Equals(SEG_KEY_MODEL_SET, uri.Segments[8], StringComparison.Ordinal), "Invalid modelset tag");
            createdUrn.ModelSet = Guid.Parse(uri.Segments[9].TrimEnd(TRIM_CHARS));
            UrlUtils.Verify(String.Equals(SEG_KEY_LINEAGE, uri.Segments[10], StringComparison.Ordinal), "Invalid model tag");
            // LineageUrn is taken without decoding, mirroring ToAccUrl, which writes it without
            // escaping.
            createdUrn.LineageUrn = uri.Segments[11].TrimEnd(TRIM_CHARS);
            UrlUtils.Verify(String.Equals(SEG_KEY_VIEWABLE, uri.Segments[12], StringComparison.Ordinal), "Invalid name tag");
            // Percent-escapes written by ToAccUrl are undone here and for the file name below.
            createdUrn.ViewableName = Uri.UnescapeDataString(uri.Segments[13].TrimEnd(TRIM_CHARS));
            createdUrn.FileName = Uri.UnescapeDataString(uri.Segments[14]);
            createdUrn.ViewId = null;
            // Every nwacc URL parses as explicit with no view id.
            createdUrn.IsExplicit = true;
            return createdUrn;
        }

        /// <summary>
        /// Throws ArgumentException carrying msg, or the default message when msg is null. This is
        /// the same behaviour as UrlUtils.Verify, and FromAccUrl uses both.
        /// </summary>
        static void Verify(bool val, string msg = null)
        {
            if (!val)
            {
                throw new ArgumentException(msg);
            }
        }
    }
}
