/*
 * Header values from the endpoint reply; it holds only a region.
 */
namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    public class Headers
    {
        public string Region { get; set; }
    }
}
