/*
 * Generic result wrapper that pairs a payload of type T with a success flag and a file path.
 */
namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class IOResponse<T>
    {
        public T Data { get; set; }
        public bool Success { get; set; }
        public string FilePath { get; set; }
    }
}
