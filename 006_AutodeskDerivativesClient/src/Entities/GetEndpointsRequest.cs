/*
 * Asks for the service endpoints that apply to one URN.
 */
namespace Autodesk.Derivatives.Client.Entities
{
    public class GetEndpointsRequest
    {
        public string Urn { get; set; }
    }
}
