/*
 * Gives synchronous callers access to aggregate operations on Worker.Instance: reading a given or
 * latest aggregate version, creating an aggregate or a version, and getting, downloading or
 * uploading a private NWF. Each method runs the async Worker call on a thread-pool thread and
 * blocks on Result until it completes. Every method except DownloadPrivateNwf reads the token and
 * Common Services host from TokenSource inside that thread-pool task, so each request uses the
 * values current at call time. Results come back as ApiResponse wrappers from Worker unchanged. An
 * exception escaping the Worker call would surface from Result wrapped in an AggregateException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    internal class AggregateService
    {
        /// <summary>
        /// Asks for one numbered version of the aggregate identified by project, folder URN and
        /// aggregate id.
        /// </summary>
        public static ApiResponse<AggregateVersion> GetAggregateVersion(Guid projectId, string folderUrn, Guid aggregateId, int version)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.GetAggregateVersion(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    folderUrn,
                    aggregateId,
                    version);
            }).Result;
        }

        /// <summary>
        /// Same lookup as GetAggregateVersion but without a version number, leaving the choice of
        /// version to the Worker call.
        /// </summary>
        public static ApiResponse<AggregateVersion> GetLatestAggregateVersion(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.GetLatestAggregateVersion(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    folderUrn,
                    aggregateId);
            }).Result;
        }

        /// <summary>
        /// Forwards every argument unchanged, including is_private; the response data is a Guid.
        /// </summary>
        public static ApiResponse<Guid> CreateAggregate(Guid projectId, string folderUrn, Guid modelSetId, string name, string description, bool is_private)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.CreateAggregate(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    folderUrn,
                    modelSetId,
                    name,
                    description,
                    is_private);
            }).Result;
        }

        /// <summary>
        /// Sends the given AggregateVersion object as is; the response carries only a bool.
        /// </summary>
        public static ApiResponse<bool> CreateAggregateVersion(Guid projectId, string folderUrn, Guid aggregateId, AggregateVersion data)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.CreateAggregateVersion(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    folderUrn,
                    aggregateId,
                    data);
            }).Result;
        }

        /// <summary>
        /// Same project, folder and aggregate triple as the other reads, returning a
        /// CloudNwfVersion in the response.
        /// </summary>
        public static ApiResponse<CloudNwfVersion> GetLatestPrivateNwfVersion(Guid projectId, string folderUrn, Guid aggregateId)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.GetLatestPrivateNwfVersion(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    folderUrn,
                    aggregateId);
            }).Result;
        }

        /// <summary>
        /// The only method that sends no token or host, passing just the URL it was given.
        /// </summary>
        public static ApiResponse<string> DownloadPrivateNwf(string download_url)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.DownloadPrivateNwf(
                    download_url);
            }).Result;
        }

        /// <summary>
        /// Forwards the temporary file path and both version numbers unchanged alongside the usual
        /// token, host and identifiers.
        /// </summary>
        public static ApiResponse<bool> UploadPrivateNwf(Guid projectId, string folderUrn, Guid aggregateId, string tempNwfFile, int expectedNwfVersion, int fileFormatVersion)
        {
            return Task.Run(async () =>
            {
                return await Worker.Instance.UploadPrivateNwf(
                    TokenSource.GetToken(),
                    TokenSource.GetCommonServicesHost(),
                    projectId,
                    folderUrn,
                    aggregateId,
                    tempNwfFile,
                    expectedNwfVersion,
                    fileFormatVersion);
            }).Result;
        }
    }
}
