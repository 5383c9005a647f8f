using System.Net.Http;
using Newtonsoft.Json.Linq;
using Autodesk.DesktopConnector.API;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
    // Interface to decouple searching of Desktop Connector.
    public interface IModelRecordProvider
    {
        /// <summary>
        /// Builds a record for a model id and local file path, with the outcome wrapped in an API
        /// response.
        /// </summary>
        ApiResponse<ModelRecord> CreateModelRecord(string modelId, string filePath);
    }
}
