// Stand-in for the derivative service's reads of the SVF files (and the files they name) that the
// seeded manifests hold (derivativeservice/v2/derivatives/): their size on HEAD and the byte range
// asked for ("Range: bytes=first-last", answered 206) on GET.
using System;
using System.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        void MapSvf()
        {
            const string file = "/derivativeservice/v2/derivatives/(?<urn>urn(:|%3[Aa])adsk\\.viewing(:|%3[Aa]).+)";
            Map("HEAD", file, r => _derivativeFiles.TryGetValue(r["urn"], out var bytes) ? Bytes(bytes, MimeOf(r["urn"])) : Error(404, "No such derivative"));
            // The GET route of Derivatives.cs answers whole files; a ranged GET gets the part asked for.
            var get = _routes.Single(route => route.Method == "GET" && route.Pattern.ToString() == "^" + file + "$");
            var whole = get.Handler;
            get.Handler = r => r.Headers["Range"] == null ? whole(r) : ByteRange(whole(r), r.Headers["Range"]);
        }

        /// <summary>The bytes "bytes=first-last" names (last clipped to the end); 416 when first is past the end.</summary>
        static Response ByteRange(Response whole, string range)
        {
            if (whole.Status != 200)
            {
                return whole;
            }
            var bounds = range.Substring("bytes=".Length).Split('-');
            long length = whole.Body.Length, first = long.Parse(bounds[0]);
            long last = Math.Min(bounds[1] == "" ? length - 1 : long.Parse(bounds[1]), length - 1);
            if (first > last)
            {
                var refused = Error(416, "Range not satisfiable");
                refused.Headers["Content-Range"] = $"bytes */{length}";
                return refused;
            }
            var part = Bytes(whole.Body.Skip((int)first).Take((int)(last - first + 1)).ToArray(), whole.ContentType);
            part.Status = 206;
            part.Headers["Content-Range"] = $"bytes {first}-{last}/{length}";
            return part;
        }
    }
}
