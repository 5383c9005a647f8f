namespace Autodesk.Nucleus.Clash.Client.V3
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class LegacyNewAssignedClashGroup : Autodesk.Nucleus.Clash.Client.V3.BaseNewAssignedClashGroup
    {
        [Newtonsoft.Json.JsonProperty("documentLineageUrn", Required = Newtonsoft.Json.Required.AllowNull)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        [System.ComponentModel.DataAnnotations.StringLength(256)]
        public string? DocumentLineageUrn { get; set; }

        [Newtonsoft.Json.JsonProperty("documentVersion", Required = Newtonsoft.Json.Required.AllowNull)]
        public int DocumentVersion { get; set; }

        private System.Collections.Generic.IDictionary<string, object?> _additionalProperties = new System.Collections.Generic.Dictionary<string, object?>();

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object?> AdditionalProperties
        {
            get { return _additionalProperties; }
            set { _additionalProperties = value; }
        }
    }
}
