namespace Autodesk.Nucleus.Scopes.Entities.V3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.21.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum BaseNewModelSetIssueAssignedToType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "User")]
        User = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Role")]
        Role = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Company")]
        Company = 2,
    }
}
