/*
 * The Apigee endpoint group: a base endpoint, header values and two API URI sets.
 */
namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    public class Apigee
    {
        public string Endpoint { get; set; }

        public Headers Headers { get; set; }

        public ApigeeDsApi DsAPIs { get; set; }

        public ApigeeMdApi MdAPIs { get; set; }
    }
}
