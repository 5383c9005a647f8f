namespace Autodesk.Nucleus.Clash.Client.V3
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class ClashInstances
    {
        [Newtonsoft.Json.JsonProperty("cid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long Cid { get; set; }

        [Newtonsoft.Json.JsonProperty("ldid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Ldid { get; set; }

        [Newtonsoft.Json.JsonProperty("loid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Loid { get; set; }

        [Newtonsoft.Json.JsonProperty("lvid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Lvid { get; set; }

        [Newtonsoft.Json.JsonProperty("rdid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Rdid { get; set; }

        [Newtonsoft.Json.JsonProperty("roid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Roid { get; set; }

        [Newtonsoft.Json.JsonProperty("rvid", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Rvid { get; set; }

        private System.Collections.Generic.IDictionary<string, object?> _additionalProperties = new System.Collections.Generic.Dictionary<string, object?>();

        [Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object?> AdditionalProperties
        {
            get { return _additionalProperties; }
            set { _additionalProperties = value; }
        }
    }
}
