namespace Autodesk.Nucleus.Scopes.Entities.V3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.21.0 (Newtonsoft.Json v9.0.0.0)")]
    public partial class UpdateModelSetView
    {
    }
}
