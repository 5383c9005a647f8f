namespace Autodesk.Nucleus.Clash.Client.V3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum ClashGroupJobStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Failed")]
        Failed = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"Running")]
        Running = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"Succeeded")]
        Succeeded = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"Archived")]
        Archived = 3,

    }

}
