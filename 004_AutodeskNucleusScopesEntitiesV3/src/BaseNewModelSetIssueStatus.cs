namespace Autodesk.Nucleus.Scopes.Entities.V3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.21.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum BaseNewModelSetIssueStatus
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Open")]
        Open = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Draft")]
        Draft = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Pending")]
        Pending = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "InProgress")]
        InProgress = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Completed")]
        Completed = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "InReview")]
        InReview = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NotApproved")]
        NotApproved = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "InDispute")]
        InDispute = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Closed")]
        Closed = 8,
    }
}
