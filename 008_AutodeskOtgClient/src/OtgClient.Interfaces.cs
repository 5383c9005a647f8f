/*
 * Declares the client contract for fetching conversion results: manifests, model streams, geometry
 * and material assets, property data, OTG and LMV ID mappings, and viewable info. Most data
 * methods take an OtgManifest, or an OtgPaths plus an OtgView, so a caller first gets the manifest
 * with GetManifest and then passes either the manifest or its Paths and one of its Views. Every
 * member returns a Task or an IAsyncEnumerable and accepts a CancellationToken, and most also take
 * an optional ACM session string for request headers. IOtgPropertyLookup then resolves the
 * attribute and value entries that belong to one object ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Otg.Client.Entities.Model;
using Autodesk.Otg.Client.Entities.Model.Geometry;
using Autodesk.Otg.Client.Entities.Model.Materials;
using Autodesk.Otg.Client.Entities.Stream;
using Autodesk.Otg.Client.Entities.Manifest;
using Autodesk.Otg.Client.Entities.Properties;
using Autodesk.Otg.Client.Entities.Viewable;
using System.IO;
using System.Text.Json;

namespace Autodesk.Otg.Client
{
    /// <summary>
    /// Client used to communicate with OTG endpoints
    /// </summary>
    public interface IOtgClient
    {
        #region Manifest

        /// <summary>
        /// Gets the manifest for a given URN
        /// </summary>
        /// <param name="urn">URN of model</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>The raw manifest as a <see cref="JsonDocument"/></returns>
        Task<JsonDocument> GetRawManifest(string urn, CancellationToken token);

        #endregion
        #region Model

        /// <summary>
        /// Gets the model for a given URN
        /// </summary>
        /// <param name="paths">Paths object containing URL information for downloading a manifest</param>
        /// <param name="view">Derivative where the model is located</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>OTG model for the specified URN</returns>
        Task<OtgModel> GetModel(OtgPaths paths, OtgView view, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets the raw model for a given URN as a JsonDocument. This document can contain
        /// more data than the OTG model would allow for direct deserialization. For example,
        /// if the attributes do not conform to the structure expected by this library,
        /// or if the type of attribute is not yet supported.
        /// </summary>
        /// <param name="manifestUrn">URN of model</param>
        /// <param name="viewableStorageUrn">Urn of viewable storage</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Raw model as a <see cref="JsonDocument"/></returns>
        Task<JsonDocument> GetRawModel(string manifestUrn, string viewableStorageUrn, CancellationToken token);

        #endregion
        #region Properties

        /// <summary>
        /// Gets a property asset as a readable JSON stream.
        /// </summary>
        /// <param name="manifest">Manifest to load asset from</param>
        /// <param name="asset">The asset to load</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Stream to JSON data</returns>
        Task<System.IO.Stream> GetPropertyAsset(OtgManifest manifest, OtgAsset asset, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets the Id's from an OTG model to the corresponding IDs in an LMV model. 
        /// </summary>
        /// <param name="manifest">Manifest containing the asset</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <remarks>
        /// This mapping has all the information to connect the two models. 
        /// OTG does not start from zero, and LMV may exclude certain IDs from the model because of filtering.
        /// </remarks>
        /// <returns>Mapping of the ids</returns>
        Task<IReadOnlyDictionary<uint, uint>> GetOtgIdToLmvIdMapping(OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets the Id's from an LMV model to the corresponding IDs in an OTG model. 
        /// </summary>
        /// <param name="manifest">Manifest containing the asset</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <remarks>
        /// This mapping has all the information to connect the two models. 
        /// OTG does not start from zero, and LMV may exclude certain IDs from the model because of filtering.
        /// </remarks>
        /// <returns>Mapping of the ids</returns>
        Task<IReadOnlyDictionary<uint, uint>> GetLmvIdToOtgIdMapping(OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets all the unique OTG IDs contained in a model. If the model contains renderable instances and property-only objects they will be in the same list.
        /// </summary>
        /// <param name="manifest">Manifest with the data</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of unique OTG IDs from the model.</returns>
        [Obsolete("Use ObjectIdMapper.OtgIds(await GetRawOtgIds(manifest, acmSession, token)) instead")]
        Task<ISet<uint>> GetOtgIds(OtgManifest manifest, string acmSession, CancellationToken token);

	    /// <summary>
	    /// Gets the raw list of unique OTG IDs from the model as reported by the service. If the model contains renderable instances
	    /// and property-only objects they will be in the same list. Also the list might contain duplicate IDs.
	    /// </summary>
	    /// <param name="manifest">Manifest with the data</param>
	    /// <param name="acmSession">Optional ACM session to use for headers</param>
	    /// <param name="token">Cancellation token</param>
	    /// <returns>Raw list of unique OTG IDs from the model. May contain duplicate IDs</returns>
	    Task<uint[]> GetRawOtgIds(OtgManifest manifest, string acmSession, CancellationToken token);

        #endregion
        #region Flyweights (Manifest + Asset Data)

        /// <summary>
        /// Gets an OtgManifest flyweight, given a URN.
        /// </summary>
        /// <remarks>
        /// A flyweight is useful for data that is potentially large, where the uncompressed memory is not required. Methods that take a flyweight don't
        /// decompress any embedded assets unless necessary to access via this flyweight. Methods that return flyweights are able to list needed child asset
        /// references for specific derivatives amongst other things.
        /// </remarks>
        /// <param name="urn">URN of model</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>The OTG manifest as a flyweight</returns>
        Task<OtgManifest> GetManifest(string urn, CancellationToken token);
        
        #endregion
        #region Flyweights (Assets)

        /// <summary>
        /// Gets a list of geometry asset hashes for a specific derivative
        /// </summary>
        /// <param name="paths">Paths object containing URL information for downloading a manifest</param>
        /// <param name="view">Derivative where the model is located</param>
        /// <param name="asset">Parent model or parent asset</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of OTG geometry hashes</returns>
        Task<OtgHash[]> GetGeometryHashes(OtgPaths paths, OtgView view, OtgModelAssets asset, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets a list of material asset hashes for a specific derivative as a flyweight
        /// </summary>
        /// <param name="paths">Paths object containing URL information for downloading a manifest</param>
        /// <param name="view">Derivative where the model is located</param>
        /// <param name="asset">Parent model or parent asset</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of OTG material hashes</returns>
        Task<OtgHash[]> GetMaterialHashes(OtgPaths paths, OtgView view, OtgModelAssets asset, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets a list of fragment assets for a specific derivative as a flyweight
        /// </summary>
        /// <param name="paths">Paths object containing URL information for downloading a manifest</param>
        /// <param name="view">Derivative where the model is located</param>
        /// <param name="asset">Parent model or parent asset</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of OTG fragments</returns>
        Task<OtgFragment[]> GetAssetFragments(OtgPaths paths, OtgView view, OtgModelAssets asset, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets a list of fragment bounding boxes for a specific derivative as a flyweight
        /// </summary>
        /// <param name="paths">Paths object containing URL information for downloading a manifest</param>
        /// <param name="view">Derivative where the model is located</param>
        /// <param name="asset">Parent model or parent asset</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of bounding boxes</returns>
        Task<OtgBoundingBox[]> GetFragmentBoundingBoxes(OtgPaths paths, OtgView view, OtgModelAssets asset, string acmSession, CancellationToken token);

        #endregion
        #region Data (Assets)
        /// <summary>
        /// Gets a geometry asset from a specific parent (either the model or a parent asset)
        /// </summary>
        /// <remarks>
        /// THIS FUNCTION IS DEPRECATED. PLEASE USE THE IOTGWEBSOCKETSCLIENT TO GET GEOMETRY.
        /// </remarks>
        /// <param name="sharedAssets">The smaller data structure containing lists of geometries/materials/bounding boxes</param>
        /// <param name="hash">Hash of geometry to fetch</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Geometry requested</returns>
        [Obsolete("Please use the IOtgWebSocketsClient which accepts a batch of hashes")]
        Task<IOtgGeometry> GetGeometry(OtgModelSharedAssets sharedAssets, string hash, string acmSession, CancellationToken token);

        /// <summary>
        /// Gets a material asset from a specific parent (either the model or a parent asset)
        /// </summary>
        /// <param name="sharedAssets">The smaller data structure containing lists of geometries/materials/bounding boxes</param>
        /// <param name="hash">Hash of material to fetch</param>
        /// <param name="acmSession">Optional ACM session to use for headers</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Material requested</returns>
        Task<OtgMaterialManifest> GetMaterial(OtgModelSharedAssets sharedAssets, string hash, string acmSession, CancellationToken token);

        /// <summary>
        /// Deletes a project
        /// </summary>
        /// <param name="hubId">ID of the hub containing the project</param>
        /// <param name="projectId">ID of the project to delete</param>
        /// <param name="token">Cancellation token</param>
        Task DeleteProject(Guid hubId, Guid projectId, CancellationToken token);

        #endregion

        /// <summary>
        /// Returns an IOtgPropertyLookup for the manifest's property data. Its GetProperties needs
        /// IReadOnlyList arguments, while GetPropertyAttributes and GetPropertyValues return async
        /// streams, so those streams must be collected into lists before GetProperties is called.
        /// </summary>
        Task<IOtgPropertyLookup> GetObjectPropertiesLookup(
            OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Streams the manifest's attribute definitions. OtgPropertyAttribute is bound to
        /// OtgPropertiesAttributeConverter, so when decoded through System.Text.Json an entry that
        /// is a bare string comes out as a null element.
        /// </summary>
        IAsyncEnumerable<OtgPropertyAttribute> GetPropertyAttributes(OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Streams property values. OtgPropertyValue is bound to OtgPropertiesValuesConverter, so
        /// when decoded through System.Text.Json numbers arrive as raw text in String and
        /// unreadable tokens become the placeholder text. The collected list is one of the two
        /// lists that IOtgPropertyLookup.GetProperties receives.
        /// </summary>
        IAsyncEnumerable<OtgPropertyValue> GetPropertyValues(OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Returns the attribute-value offsets as a fully loaded read-only list of ints, unlike the
        /// streamed attribute and value methods.
        /// </summary>
        Task<IReadOnlyList<int>> GetPropertyAttributeValueOffsets(OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Returns the attribute-value buffer as an unparsed Stream, leaving all decoding to the
        /// caller.
        /// </summary>
        Task<System.IO.Stream> GetPropertyAttributeValueBuffer(OtgManifest manifest, string acmSession, CancellationToken token);

        /// <summary>
        /// Streams external IDs as strings, so a caller can consume them one at a time as the
        /// enumeration advances.
        /// </summary>
        IAsyncEnumerable<string> GetExternalIds(OtgManifest manifest, string acmSession, CancellationToken token);
        /// <summary>
        /// Takes a URN and not a manifest, so it can be called without first fetching one, and
        /// returns the parsed ViewableInfo.
        /// </summary>
        Task<ViewableInfo> GetViewableInfo(string urn, string acmSession, CancellationToken token);

        /// <summary>
        /// Raw counterpart of GetViewableInfo, built from a manifest URN and a viewable-info URN.
        /// As with the other raw methods, the returned JsonDocument rents pooled memory that is
        /// given back only when the caller disposes it.
        /// </summary>
        Task<JsonDocument> GetRawViewableInfo(string manifestUrn, string viewableInfoUrn, CancellationToken token);
    }

    /// <summary>
    /// Answers property queries for one object at a time, keyed by a uint object ID.
    /// </summary>
    public interface IOtgPropertyLookup
    {
        /// <summary>
        /// Returns the int pairs recorded for one object ID, without needing the attribute and
        /// value lists that GetProperties requires.
        /// </summary>
        IEnumerable<KeyValuePair<int, int>> GetAttributeValueIndices(uint objectId);
        /// <summary>
        /// Pairs an object's attributes with its values using the lists the caller supplies, so
        /// those lists have to be collected first from GetPropertyAttributes and GetPropertyValues.
        /// </summary>
        IEnumerable<KeyValuePair<OtgPropertyAttribute, OtgPropertyValue>>  GetProperties(
            IReadOnlyList<OtgPropertyAttribute> propertyAttributes,
            IReadOnlyList<OtgPropertyValue> propertyValues, uint objectId);
    }
}
