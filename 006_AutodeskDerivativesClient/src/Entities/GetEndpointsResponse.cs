/*
 * Endpoint reply split into the Cdn and Apigee endpoint groups.
 */
using Autodesk.Derivatives.Client.Entities.Endpoints;
using Autodesk.Http;

namespace Autodesk.Derivatives.Client.Entities
{
    public class GetEndpointsResponse 
    {
        public Cdn Cdn { get; set; }

        public Apigee Apigee { get; set; }
    }
}
