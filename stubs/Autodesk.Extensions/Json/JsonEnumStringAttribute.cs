// Stand-in for the outside helper library's JSON enum names (Autodesk.Extensions.Json.JsonEnumStringAttribute).
namespace Autodesk.Extensions.Json
{
    /// <summary>The text an enum member is written as in JSON and headers.</summary>
    public class JsonEnumStringAttribute : StringValueAttribute
    {
        public JsonEnumStringAttribute(string value) : base(value) { }
    }
}
