namespace Autodesk.Nucleus.Scopes.Entities.V3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.21.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum ModelSetVersionSummaryStatus
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Pending")]
        Pending = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Processing")]
        Processing = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Successful")]
        Successful = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Partial")]
        Partial = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Failed")]
        Failed = 4,
    }
}
