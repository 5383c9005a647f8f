/*
 * Data shapes that Newtonsoft.Json maps a design description document onto. A root with optional
 * name and version wraps one DesignDescription, which holds design graphs, and each graph lists
 * design objects whose references carry id lists and relationships. Members marked Required.Always
 * make deserialization throw when the property is missing or null. DefaultValueHandling.Ignore
 * leaves null or default members out when serializing. Free-form parts such as share info and
 * metadata stay as raw JObject values.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Autodesk.Derivatives.Client.Entities.DesignDescription
{
  public class DesignDescription
  {
    [JsonProperty("id", Required = Required.Always)]
    public string Id { get; set; }
    [JsonProperty("name", Required = Required.Always)]
    public string Name { get; set; }
    [JsonProperty("currentVersion", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string CurrentVersion { get; set; }
    /// <summary>
    /// Must be present and not null, though an empty array is accepted.
    /// </summary>
    [JsonProperty("designGraphs", Required = Required.Always)]
    public IEnumerable<DesignGraph> DesignGraphs { get; set; }
  }

  public class DesignDescriptionRoot
  {
    [JsonProperty("name", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Name { get; set; }
    [JsonProperty("version", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Version { get; set; }
    /// <summary>
    /// The only required member of the root; name and version may be absent.
    /// </summary>
    [JsonProperty("designDescription", Required = Required.Always)]
    public DesignDescription DesignDescription { get; set; }
  }

  public class DesignGraph
  {
    [JsonProperty("creationDate", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string CreationDate { get; set; }
    [JsonProperty("creatingService", Required = Required.Always)]
    public string CreatingService { get; set; }
    /// <summary>
    /// Must be present; the values are plain integers.
    /// </summary>
    [JsonProperty("rootIds", Required = Required.Always)]
    public IEnumerable<int> RootIds { get; set; }
    /// <summary>
    /// Same element type as DesignObjects, but optional and left out of output when null.
    /// </summary>
    [JsonProperty("designObjectRefs", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IEnumerable<DesignObject> DesignObjectRefs { get; set; }
    [JsonProperty("designObjects", Required = Required.Always)]
    public IEnumerable<DesignObject> DesignObjects { get; set; }
  }

  public class DesignObject
  {
    /// <summary>
    /// Not required, so an object without "id" gets 0.
    /// </summary>
    [JsonProperty("id")]
    public int Id { get; set; }
    /// <summary>
    /// A missing version deserializes as 0, and with no Ignore setting it is written even when 0.
    /// </summary>
    [JsonProperty("version", Required = Required.Default)]
    public int Version { get; set; }
    [JsonProperty("about", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string About { get; set; }
    [JsonProperty("lineage", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Lineage { get; set; }
    [JsonProperty("from", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string From { get; set; }
    /// <summary>
    /// The only member of a design object that must be present.
    /// </summary>
    [JsonProperty("relativePath", Required = Required.Always)]
    public string RelativePath { get; set; }
    [JsonProperty("downloadAs", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string DownloadAs { get; set; }
    [JsonProperty("friendlyName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string FriendlyName { get; set; }
    [JsonProperty("displayName", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string DisplayName { get; set; }
    /// <summary>
    /// Nullable so that absent differs from false; null is left out of output.
    /// </summary>
    [JsonProperty("zipped", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool? Zipped { get; set; }
    [JsonProperty("rootFile", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string RootFile { get; set; }
    [JsonProperty("contentType", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string ContentType { get; set; }
    /// <summary>
    /// No DefaultValueHandling here, so under default serializer settings a null value is still
    /// written.
    /// </summary>
    [JsonProperty("shareInfo")]
    public Newtonsoft.Json.Linq.JObject ShareInfo { get; set; }
    [JsonProperty("references", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IEnumerable<Reference> References { get; set; }
    [JsonProperty("metadata", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Newtonsoft.Json.Linq.JObject Metadata { get; set; }
  }

  public class Reference
  {
    [JsonProperty("type")]
    public string Type { get; set; }
    [JsonProperty("ids")]
    public IEnumerable<int> Ids { get; set; }
    [JsonProperty("relationships", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IEnumerable<Relationship> Relationships { get; set; }
  }

  public class Relationship
  {
    /// <summary>
    /// Not required, so a relationship without "id" gets 0.
    /// </summary>
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("metadata", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Newtonsoft.Json.Linq.JObject Metadata { get; set; }
  }
}
