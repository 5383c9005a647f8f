namespace Autodesk.Nucleus.Clash.Client.V3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum BaseNewAssignedClashGroupStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Open")]
        Open = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"Draft")]
        Draft = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"Pending")]
        Pending = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"InProgress")]
        InProgress = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"Completed")]
        Completed = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"InReview")]
        InReview = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"NotApproved")]
        NotApproved = 6,

        [System.Runtime.Serialization.EnumMember(Value = @"InDispute")]
        InDispute = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"Closed")]
        Closed = 8,

    }

}
