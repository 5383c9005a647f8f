/*
 * Checks the model and aggregate URL types by writing them to text and parsing them back, along
 * with version parsing from Utils and the RFC 6920 base64 extensions. Sample gives a fresh BIM 360
 * model URL on fixed ids; each test may change it, turn it into text with ToString or ToAccUrl,
 * then read it back with TryFromUrl. Text that is refused must give false and leave the parsed
 * result null.
 */
using System;
using System.Collections.Generic;
using Pelvotor.Nwi.Common;
using Xunit;

namespace Nwi.Tests.Common
{
    public class UrlTests
    {
        /// <summary>
        /// Each id repeats a single digit, so a field parsed into the wrong place shows at once.
        /// </summary>
        static readonly Guid Account = Guid.Parse("11111111-1111-1111-1111-111111111111");
        static readonly Guid Project = Guid.Parse("22222222-2222-2222-2222-222222222222");
        static readonly Guid ModelSet = Guid.Parse("33333333-3333-3333-3333-333333333333");

        /// <summary>
        /// A new object is built on each call so tests can change fields freely; Container is set
        /// to the project id, which the ACC test expects to read back.
        /// </summary>
        static ModelUrl Sample() => new ModelUrl
        {
            Host = Host.Production,
            Account = Account,
            Project = Project,
            Container = Project,
            ModelSet = ModelSet,
            LineageUrn = "urn:adsk.wipprod:dm.lineage:abc/def",
            ViewableName = "3D View",
        };

        [Fact]
        public void Bim360UrlRoundTripsWithViewAndExplicitFlag()
        {
            var url = Sample();
            // ViewId and IsExplicit are set only here, so the round trip shows that both survive
            // the text form.
            url.ViewId = Guid.NewGuid();
            url.IsExplicit = true;

            Assert.True(ModelUrl.TryFromUrl(url.ToString(), out var parsed));
            Assert.StartsWith("nwbim360://developer.api.autodesk.com/coord/v1/", url.ToString());
            Assert.Equal(url.LineageUrn, parsed.LineageUrn);
            Assert.Equal(url.ViewableName, parsed.ViewableName);
            Assert.Equal(url.ViewId, parsed.ViewId);
            Assert.True(parsed.IsExplicit);
            Assert.Equal(ModelSet, parsed.ModelSet);
            Assert.Equal(Host.Production, parsed.Host);
        }

        [Fact]
        public void AccUrlIsExplicitAndUsesProjectAsContainer()
        {
            var url = Sample();
            url.LineageUrn = "urn:adsk.wipprod:dm.lineage:abc";
            url.FileName = "Tower A.rvt";

            // IsExplicit was never set on this sample, yet the parsed ACC URL reports it, and the
            // file name set only here comes back too.
            Assert.True(ModelUrl.TryFromUrl(url.ToAccUrl(), out var parsed));
            Assert.True(parsed.IsExplicit);
            Assert.Equal(Project, parsed.Container);
            Assert.Equal("Tower A.rvt", parsed.FileName);
            Assert.Equal("3D View", parsed.ViewableName);
        }

        [Theory]
        [InlineData("nwbim360://example.com/coord/v1/region/any/account/x")]
        [InlineData("http://developer.api.autodesk.com/x.svf")]
        [InlineData("not a url")]
        public void MalformedModelUrlIsRefused(string text)
        {
            // The three texts are refused for different reasons: a host other than the developer
            // API host, an http svf link, and text that is not a URL. Each leaves parsed null.
            Assert.False(ModelUrl.TryFromUrl(text, out var parsed));
            Assert.Null(parsed);
        }

        [Fact]
        public void Bim360UrlWithoutTypeIsRefused()
        {
            // Only the type parameter changes, from .svf to .rvt, and that alone makes the parse
            // fail.
            var text = Sample().ToString().Replace("type=.svf", "type=.rvt");
            Assert.False(ModelUrl.TryFromUrl(text, out _));
        }

        [Fact]
        public void AggregateUrlRoundTripsAndComparesById()
        {
            var url = new AggregateUrl
            {
                AccountId = Account,
                ProjectId = Project,
                FolderUrn = "urn:adsk.wipprod:fs.folder:co.xyz",
                AggregateId = Guid.NewGuid(),
                FileName = "Coordination view.nwfacc",
            };

            Assert.True(AggregateUrl.TryParse(url.ToString(), out var parsed));
            Assert.Equal(url.FolderUrn, parsed.FolderUrn);
            // DisplayName is the file name without its .nwfacc extension.
            Assert.Equal("Coordination view", parsed.DisplayName);
            Assert.Equal(url, parsed);
            // Text with the nwacc scheme but only a partial path is refused.
            Assert.False(AggregateUrl.TryParse("nwacc://adsk/v1/region/any/account/x", out _));
        }

        [Fact]
        public void AggregateUrlsOfOneAggregateAreOneKey()
        {
            var id = Guid.NewGuid();
            var saved = new AggregateUrl { ProjectId = Project, AggregateId = id, FileName = "Level 2.nwfacc" };
            var renamed = new AggregateUrl { ProjectId = Project, AggregateId = id, FileName = "Level 2 review.nwfacc" };

            // Two URLs with equal project and aggregate ids but different file names collapse into
            // one set entry, so equality and hash code ignore the file name.
            Assert.Single(new HashSet<AggregateUrl> { saved, renamed });
        }

        [Theory]
        [InlineData("urn:adsk.wipprod:fs.file:vf.abc?version=7", true, 7)]
        [InlineData("urn:adsk.wipprod:fs.file:vf.abc", false, 0)]
        [InlineData("urn:adsk.wipprod:fs.file:vf.abc?version=7x", false, 0)]
        public void VersionNumberIsTakenFromUrn(string urn, bool found, int version)
        {
            // Only a whole number after ?version= counts: 7 parses, while "7x" and a urn with no
            // query both fail. The parsed value is checked only when parsing succeeded.
            Assert.Equal(found, Utils.TryExtractVersionNumberFromUrn(urn, out int parsed));
            if (found)
            {
                Assert.Equal(version, parsed);
            }
        }

        [Fact]
        public void SafeBase64IsUrlSafeAndRoundTrips()
        {
            const string text = "urn:a?b>>~~/c";
            string encoded = text.SafeUrlEncode_RFC6920();
            // The encoded text may contain neither the = padding nor the + and / of the standard
            // base64 alphabet, and decoding must give the input back.
            Assert.DoesNotContain("=", encoded);
            Assert.DoesNotContain("/", encoded);
            Assert.DoesNotContain("+", encoded);
            Assert.Equal(text, encoded.SafeUrlDecode_RFC6920());
        }
    }
}
