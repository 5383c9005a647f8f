/*
 * Turns a response into a DesignTreeNode. It reads the whole content stream, loads it as one
 * JObject and hands that to DesignTreeParser, whose result becomes the output body.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Fluent;
using Autodesk.Http.Fluent.Implementation;
using Autodesk.Derivatives.Client.Bubble;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Derivatives.Client
{
    /// <inheritdoc/>
    public class 
    DesignTreeNodeResponseMarshaller : JsonResponseMarshaller<DesignTreeNode>
    {
        /// <inheritdoc/>
        protected async override Task
        MarshalAsync(
            JsonResponse<DesignTreeNode> output,
            HttpResponseMessage input,
            CancellationToken ct
        )
        {
            using (var stream = await input.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using(var jsonReader = new JsonTextReader(new StreamReader(stream)))
            {
                // The root must be a JSON object; an array or scalar root makes JObject.Load
                // throw.
                var root = JObject.Load(jsonReader);
                output.Body = new DesignTreeParser().ReadDesignNode(root);
            }
        }
    }
}
