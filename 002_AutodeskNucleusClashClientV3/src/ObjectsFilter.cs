namespace Autodesk.Nucleus.Clash.Client.V3
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class ObjectsFilter
    {
    }
}
