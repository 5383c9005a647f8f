namespace Autodesk.Nucleus.Scopes.Client.V3
{
    [global::System.CodeDom.Compiler.GeneratedCode("NSwag", "13.6.1.0 (NJsonSchema v10.1.21.0 (Newtonsoft.Json v9.0.0.0))")]
    public partial class FileResponse
    {
    }
}
