namespace Autodesk.Nucleus.Scopes.Entities.V3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.21.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum ModelSetViewJobStatus
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Failed")]
        Failed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Running")]
        Running = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Succeeded")]
        Succeeded = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Archived")]
        Archived = 3,
    }
}
