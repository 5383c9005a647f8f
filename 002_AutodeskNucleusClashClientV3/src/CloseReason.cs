namespace Autodesk.Nucleus.Clash.Client.V3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum CloseReason
    {
        [System.Runtime.Serialization.EnumMember(Value = @"OTHER")]
        OTHER = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"VALID_INTERFACE")]
        VALID_INTERFACE = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"VALID_PENETRATION")]
        VALID_PENETRATION = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"MINIMAL_OVERLAP")]
        MINIMAL_OVERLAP = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"ITEM_CAN_FLEX")]
        ITEM_CAN_FLEX = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"MODEL_INACCURACY")]
        MODEL_INACCURACY = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"FIELD_FIX")]
        FIELD_FIX = 6,

    }

}
