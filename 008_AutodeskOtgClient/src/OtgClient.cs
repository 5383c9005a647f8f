/*
 * Fetches model data, property data, geometry, materials and viewable info over HTTP and decodes
 * each response into the matching entity, raw JSON or stream. Every method only builds a path
 * relative to the injected HttpClient and hands it to an extension for the transfer and parsing,
 * so the client holds no state beyond that HttpClient. Most calls need an OtgManifest, its paths
 * or its shared assets first, so GetManifest normally comes before them. Property-data calls all
 * find their asset by known type in the manifest and then go through GetPropertyAsset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions.Conversion;
using Autodesk.Otg.Client.Entities;
using Autodesk.Otg.Client.Entities.Manifest;
using Autodesk.Otg.Client.Entities.Model;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Model.Materials;
using Autodesk.Otg.Client.Entities.Properties;
using Autodesk.Otg.Client.Entities.Stream;
using Autodesk.Otg.Client.Entities.Viewable;
using Autodesk.Otg.Client.Internal;
using Autodesk.Otg.Client.Internal.Geometry;
using Autodesk.Otg.Client.Internal.Properties;

namespace Autodesk.Otg.Client
{
    public sealed class OtgClient : IOtgClient
    {
        /// <summary>
        /// Supplied by the caller and shared by every request. Each path built here has no scheme
        /// or host, and the geometry error message prefixes BaseAddress to the path.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Prefix for model, property and per-view asset files, followed by one encoded storage
        /// path.
        /// </summary>
        private const string ModelDataFilePath = "modeldata/file/";
        /// <summary>
        /// Prefix for viewable-info requests; the urn is appended without encoding.
        /// </summary>
        private const string DerivativesPath = "derivativeservice/v2/derivatives/";

        public OtgClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<JsonDocument> GetRawManifest(string urn, CancellationToken token)
        {
            // JsonDocument.Parse reads the whole stream before the using disposes it, and the
            // caller owns and must dispose the returned document.
            using var stream = await _httpClient.GetJsonStream($"modeldata/manifest/{urn.SafeUrlEncode_RFC6920()}", token).ConfigureAwait(false);
            return JsonDocument.Parse(stream);
        }

        public async Task<OtgModel> GetModel(OtgPaths paths, OtgView view, string? acmSession, CancellationToken token)
        {
            // The version root and view urn are joined first and encoded as one string, not
            // encoded piece by piece.
            var fileDataPath = $"{ModelDataFilePath}{(paths.VersionRoot + view.Urn).UrlEncode()}";
            return await _httpClient.GetObjectWithModel<OtgModel>(fileDataPath.WithAcmSession(acmSession), token).ConfigureAwait(false);
        }

        public async Task<JsonDocument> GetRawModel(string manifestUrn, string viewableStorageUrn, CancellationToken token)
        {
            var fileDataPath = $"{ModelDataFilePath}{viewableStorageUrn.UrlEncode()}";
            // The decoded manifest urn is passed in the ACM session slot, so the caller gives no
            // separate session here.
            using var stream = await _httpClient.GetJsonStream(fileDataPath.WithAcmSession(manifestUrn.SafeUrlDecode_RFC6920()), token).ConfigureAwait(false);
            return JsonDocument.Parse(stream);
        }

        public async Task<Stream> GetPropertyAsset(OtgManifest manifest, OtgAsset asset, string? acmSession, CancellationToken token)
        {
            // Shared assets resolve under the shared root and the rest under the version root. The
            // null-forgiving operators assume the manifest has the relative path for whichever
            // kind is chosen.
            var assetPath = asset.IsShared ? manifest.Paths.SharedRoot + manifest.PropertyDataManifest.SharedRelativePath! : manifest.Paths.VersionRoot + manifest.PropertyDataManifest.VersionRelativePath!;
            var fileDataPath = $"{ModelDataFilePath}{(assetPath + asset.Uri).UrlEncode()}";

            // The open response stream goes to the caller, who must dispose it or wrap it in a
            // reader that does.
            return await _httpClient.GetStream(fileDataPath.WithAcmSession(acmSession), token).ConfigureAwait(false);
        }

        public async Task<IReadOnlyDictionary<uint, uint>> GetOtgIdToLmvIdMapping(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            // Single throws InvalidOperationException when the manifest lists none or more than
            // one asset of this type.
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.OtgToLmvIdMapping);
            var stream = await GetPropertyAsset(manifest, asset, acmSession, token).ConfigureAwait(false);
            // BinaryReader built this way disposes the response stream along with itself.
            using var reader = new BinaryReader(stream);
            return ObjectIdMapper.OtgIdToLmvIdMapping(reader.GetRawOtgIds());
        }

        public async Task<IReadOnlyDictionary<uint, uint>> GetLmvIdToOtgIdMapping(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            // Reads the same asset as the forward mapping; only the direction of the dictionary
            // differs.
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.OtgToLmvIdMapping);
            var stream = await GetPropertyAsset(manifest, asset, acmSession, token).ConfigureAwait(false);
            using var reader = new BinaryReader(stream);
            return ObjectIdMapper.LmvIdToOtgIdMapping(reader.GetRawOtgIds());
        }

        [Obsolete("Use ObjectIdMapper.OtgIds(await GetRawOtgIds(manifest, acmSession, token)) instead")]
        public async Task<ISet<uint>> GetOtgIds(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            // Kept for existing callers: it does the two steps the Obsolete message names.
            var rawOtgIds = await GetRawOtgIds(manifest, acmSession, token).ConfigureAwait(false);
            return ObjectIdMapper.OtgIds(rawOtgIds);
        }

        public async Task<uint[]> GetRawOtgIds(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.OtgToLmvIdMapping);
            var stream = await GetPropertyAsset(manifest, asset, acmSession, token).ConfigureAwait(false);
            using var reader = new BinaryReader(stream);
            // ToArray materializes the ids before the using disposes the reader and its stream.
            return reader.GetRawOtgIds().ToArray();
        }

        public async Task<IReadOnlyList<int>> GetPropertyAttributeValueOffsets(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.PropertyAttributeValueOffsets);
            var stream = await GetPropertyAsset(manifest, asset, acmSession, token).ConfigureAwait(false);
            return stream.GetPropertyAttributeValueOffsets();
        }

        public async Task<Stream> GetPropertyAttributeValueBuffer(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.PropertyAttributeValueBuffer);
            return await GetPropertyAsset(manifest, asset, acmSession, token).ConfigureAwait(false);
        }

        public async Task<IOtgPropertyLookup> GetObjectPropertiesLookup(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            // The buffer stream stays open across the offsets request and the lookup build. The
            // two downloads run one after the other, not in parallel.
            using var stream = await GetPropertyAttributeValueBuffer(manifest, acmSession, token).ConfigureAwait(false);
            var offsets = await GetPropertyAttributeValueOffsets(manifest, acmSession, token).ConfigureAwait(false);
            return await stream.GetObjectPropertiesLookup(offsets, token).ConfigureAwait(false);
        }

        public IAsyncEnumerable<OtgPropertyAttribute> GetPropertyAttributes(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.PropertyAttributes);
            // The asset lookup runs at call time, so a missing asset throws here rather than
            // during enumeration. The request task is passed unawaited for the reader to await.
            return PropertyResourceReader.GetPropertyAttributes(GetPropertyAsset(manifest, asset, acmSession, token), token);
        }

        public IAsyncEnumerable<OtgPropertyValue> GetPropertyValues(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.PropertyValues);
            return PropertyResourceReader.GetPropertyValues(GetPropertyAsset(manifest, asset, acmSession, token), token);
        }

        public IAsyncEnumerable<string> GetExternalIds(OtgManifest manifest, string? acmSession, CancellationToken token)
        {
            var asset = manifest.PropertyDataManifest.Assets.Single(x => x.KnownType == OtgAssetType.ExternalIds);
            return PropertyResourceReader.GetExternalIds(GetPropertyAsset(manifest, asset, acmSession, token), token);
        }

        public async Task<OtgManifest> GetManifest(string urn, CancellationToken token)
        {
            using var manifestDoc = await GetRawManifest(urn, token).ConfigureAwait(false);
            // The manifest is built while the document is alive, and the document is disposed when
            // this method returns.
            return manifestDoc.GetOtgManifest();
        }

        public async Task<OtgHash[]> GetGeometryHashes(OtgPaths paths, OtgView view, OtgModelAssets asset, string? acmSession, CancellationToken token)
        {
            // The geometry, material, fragment and bounding-box getters differ only in the asset
            // name from OtgModelAssets and the element type decoded.
            return await GetModelAsset<OtgHash>(paths, view, asset.GeometryPointers, acmSession, token).ConfigureAwait(false);
        }

        public async Task<OtgHash[]> GetMaterialHashes(OtgPaths paths, OtgView view, OtgModelAssets asset, string? acmSession, CancellationToken token)
        {
            return await GetModelAsset<OtgHash>(paths, view, asset.MaterialPointers, acmSession, token).ConfigureAwait(false);
        }

        public async Task<OtgFragment[]> GetAssetFragments(OtgPaths paths, OtgView view, OtgModelAssets asset, string? acmSession, CancellationToken token)
        {
            return await GetModelAsset<OtgFragment>(paths, view, asset.Fragments, acmSession, token).ConfigureAwait(false);
        }

        public async Task<OtgBoundingBox[]> GetFragmentBoundingBoxes(OtgPaths paths, OtgView view, OtgModelAssets asset, string? acmSession, CancellationToken token)
        {
            return await GetModelAsset<OtgBoundingBox>(paths, view, asset.FragmentsExtra, acmSession, token).ConfigureAwait(false);
        }

        public async Task<IOtgGeometry> GetGeometry(OtgModelSharedAssets sharedAssets, string hash, string? acmSession, CancellationToken token)
        {
            // Drops the first path segment and keeps the rest with its leading slash. For example,
            // "abc/def/" splits to "abc", and replacing it yields "/def/".
            var sharedAssetsPath = sharedAssets.Geometry.Replace(sharedAssets.Geometry.Split('/')[0], string.Empty);

            // Needs a hash of at least four characters, or Substring throws
            // ArgumentOutOfRangeException.
            var hashFirstPart = hash.Substring(0, 4);
            var hashSecondPart = hash.Substring(4);

            // With "/def/" and hash "1a2b3c4d" the path is "cdn/1a2b/def/3c4d" before the session
            // is added.
            var path = $"cdn/{hashFirstPart}{sharedAssetsPath}{hashSecondPart}".WithAcmSession(acmSession);

            using var stream = await _httpClient.GetStream(path, token).ConfigureAwait(false);
            try
            {
                // The response is made seekable before parsing. Only errors from reading are
                // wrapped with the request URL; errors from GetStream itself pass through
                // unwrapped.
                return GeometryResourceReader.Instance.Read(await stream.MakeSeekableAsync().ConfigureAwait(false));
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Encountered problem with data returned by GET {_httpClient.BaseAddress}{path}", e);
            }
        }

        public async Task<OtgMaterialManifest> GetMaterial(OtgModelSharedAssets sharedAssets, string hash, string? acmSession, CancellationToken token)
        {
            // Same first-segment removal as for geometry, applied to the materials path.
            var sharedAssetsPath = sharedAssets.Materials.Replace(sharedAssets.Materials.Split('/')[0], string.Empty);

            var hashFirstPart = hash.Substring(0, 4);
            var hashSecondPart = hash.Substring(4);

            // The same layout as the geometry path, with the session added on the next line
            // instead.
            var path = $"cdn/{hashFirstPart}{sharedAssetsPath}{hashSecondPart}";

            return await _httpClient.GetObjectWithMaterials<OtgMaterialManifest>(path.WithAcmSession(acmSession), token).ConfigureAwait(false);
        }

        public async Task<TStream[]> GetModelAsset<TStream>(OtgPaths paths, OtgView view, string asset, string? acmSession, CancellationToken token)
            where TStream : struct
        {
            // The view's file name is removed so the asset name resolves beside the view file. The
            // result is encoded as one string, like the model path.
            var fileDataPath = $"{ModelDataFilePath}{(paths.VersionRoot + view.Urn.RemoveFileNameFromPath() + asset).UrlEncode()}";
            // The struct constraint allows decoding into value-type arrays such as OtgHash,
            // OtgFragment and OtgBoundingBox.
            return await _httpClient.GetOtgStream<TStream>(fileDataPath.WithAcmSession(acmSession), token).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the ViewableInfo for the specified urn.
        /// </summary>
        /// <param name="urn">The urn for requested model</param>
        /// <param name="acmSession">The associated ACM session</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>The ViewableInfo for the specified urn</returns>
        public async Task<ViewableInfo> GetViewableInfo(string urn, string? acmSession, CancellationToken token)
        {
            // The urn goes into the path as given, so it must already be in the form the
            // derivatives route expects.
            var path = $"{DerivativesPath}{urn}".WithAcmSession(acmSession);
            return await _httpClient.GetObject<ViewableInfo>(path, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a JSON document for the ViewableInfo of the specified urn.
        /// </summary>
        /// <param name="manifestUrn">The requested model's manifest's urn</param>
        /// <param name="viewableInfoUrn">The urn to get the ViewableInfo for</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A JSON document of the ViewableInfo for the specified viewable info urn</returns>
        public async Task<JsonDocument> GetRawViewableInfo(string manifestUrn, string viewableInfoUrn, CancellationToken token)
        {
            // As in GetRawModel, the decoded manifest urn is used as the ACM session.
            var path = $"{DerivativesPath}{viewableInfoUrn}".WithAcmSession(manifestUrn.SafeUrlDecode_RFC6920());
            using var stream = await _httpClient.GetJsonStream(path, token).ConfigureAwait(false);
            return JsonDocument.Parse(stream);
        }

        /// <summary>
        /// Deletes the project associated with the provided projectid
        /// </summary>
        public async Task DeleteProject(Guid hubId, Guid projectId, CancellationToken token)
        {
            // Guids format with hyphens in lowercase, so the path looks like
            // "hubs/b.xxxxxxxx-xxxx-…/projects/b.yyyyyyyy-…".
            var path = "hubs/" + $"b.{hubId}" + "/projects/" + $"b.{projectId}";
            await _httpClient.Delete(path, token).ConfigureAwait(false);
        }
    }
}
