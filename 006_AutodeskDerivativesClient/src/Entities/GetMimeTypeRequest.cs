/*
 * Carries only the file type whose MIME type is asked for.
 */
namespace Autodesk.Derivatives.Client.Entities
{
    public class GetMimeTypeRequest
    {
        public string FileType { get; set; }
    }
}
