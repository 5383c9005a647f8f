/*
 * Thumbnail request for a URN, with optional width and height.
 */
namespace Autodesk.Derivatives.Client.Entities
{
    public class GetThumbnailRequest
    {
        public string Urn { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }
    }
}
