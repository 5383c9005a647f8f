/*
 * The Cdn endpoint group: a base endpoint plus its DS, MD and stream API URI sets.
 */
namespace Autodesk.Derivatives.Client.Entities.Endpoints
{
    public class Cdn
    {
        public string Endpoint { get; set; }


        public DsApi DsAPIs { get; set; }


        public MdApi MdAPIs { get; set; }

        public StreamApi StreamAPIs { get; set; }
    }
}
