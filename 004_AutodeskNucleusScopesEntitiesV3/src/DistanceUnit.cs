namespace Autodesk.Nucleus.Scopes.Entities.V3
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.21.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum DistanceUnit
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:meters-2.0.0")]
        Autodesk_unit_unitMeters2_0_0 = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:centimeters-2.0.0")]
        Autodesk_unit_unitCentimeters2_0_0 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:millimeters-2.0.0")]
        Autodesk_unit_unitMillimeters2_0_0 = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:feet-2.0.0")]
        Autodesk_unit_unitFeet2_0_0 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:inches-2.0.0")]
        Autodesk_unit_unitInches2_0_0 = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:yards-2.0.0")]
        Autodesk_unit_unitYards2_0_0 = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:kilometers-2.0.0")]
        Autodesk_unit_unitKilometers2_0_0 = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "autodesk.unit.unit:miles-2.0.0")]
        Autodesk_unit_unitMiles2_0_0 = 7,
    }
}
