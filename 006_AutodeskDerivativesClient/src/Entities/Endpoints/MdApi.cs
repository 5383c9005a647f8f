/*
 * Holds the base and derivative URIs of one API group.
 */
namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    public class MdApi
    {
        public string Base { get; set; }

        public string Derivative { get; set; }
    }
}
