/*
 * Turns a manifest JSON tree into a typed node tree. DesignTreeParser walks the JObject
 * recursively. For each object, its "type" and "role" properties choose which DesignTreeNode
 * subclass to build, and a type-specific helper fills that subclass's own fields. Children,
 * messages and properties are then read, and the fields shared by all nodes are set. The recursion
 * depth is passed along so that folders directly under the root become DesignTreeTopFolderNode and
 * keep an "otg_manifest" object. Every scalar lookup goes through GetProperty, which matches names
 * ignoring case and yields null when a property is absent.
 */
using Autodesk.Extensions.Conversion;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Derivatives.Client.Bubble
{
  /// <summary>
  /// Root node, built when the JSON type is "design". StartedAt, Owner and Urn come from the root
  /// object, and owner and urn are passed through SafeUrlDecode_RFC6920.
  /// </summary>
  public class DesignTree : DesignTreeNode
  {
    public override DesignType Type => DesignType.Design;

    public string StartedAt { get; set; }
    public string Owner { get; set; }
    public string Urn { get; set; }

  }

  public class DesignTreeFolderNode : DesignTreeNode
  {
    public override DesignType Type => DesignType.Folder;
  }

  public class DesignTreeGeometry2dNode : DesignTreeGeometryNode
  {
    /// <summary>
    /// The parser reads this value by hand, so the attribute only sets the JSON name when
    /// Newtonsoft serializes the node.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("isVectorPDF")]
    public bool? IsVectorPdf { get; set; }
  }
  public class DesignTreeGeometry3dNode : DesignTreeGeometryNode
  {
  }

  /// <summary>
  /// Shared base for 2d and 3d geometry; the parser's DesignTreeGeometryNode(node, jObject) fills
  /// these four strings for both.
  /// </summary>
  public class DesignTreeGeometryNode : DesignTreeNode
  {
    public string Units { get; set; }
    public string IntermediateFile { get; set; }
    public string IntermediateId { get; set; }
    [Newtonsoft.Json.JsonProperty("viewableID")]
    public string ViewableId { get; set; }

    public override DesignType Type => DesignType.Geometry;
  }

  /// <summary>
  /// Common fields of every node. Children starts as an empty list, so a node without a "children"
  /// property can still be enumerated, while Messages and Properties stay null when absent. Type is
  /// fixed per subclass, so both view subclasses report View and both geometry subclasses report
  /// Geometry.
  /// </summary>
  public abstract class DesignTreeNode
  {
    protected DesignTreeNode()
    {
      Children = new List<DesignTreeNode>();
    }

    public List<DesignTreeNode> Children { get; set; }
    public string Name { get; set; }
    public string Guid { get; set; }
    public string Status { get; set; }
    public string Progress { get; set; }
    public string Channel { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// Nullable so that a missing "order" or "hasThumbnail" is null rather than 0 or false.
    /// </summary>
    public int? Order { get; set; }
    public bool? HasThumbnail { get; set; }
    public string Role { get; set; }
    public string Success { get; set; }
    public string Extractor { get; set; }
    public string InputFileType { get; set; }
    /// <summary>
    /// The outer key is a property group name, and the inner map holds that group's values
    /// converted to strings.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> Properties { get; set; }
    public List<Message> Messages { get; set; }
    public abstract DesignType Type { get; }
  }

  public class DesignTreeParser
  {
    /// <summary>
    /// The root object must have type "design"; any other type builds a different subclass and the
    /// cast throws InvalidCastException.
    /// </summary>
    public DesignTree ReadDesignTree(Newtonsoft.Json.Linq.JObject jObject)
    {
      return (DesignTree)ReadDesignNode(jObject);
    }

    public DesignTreeNode ReadDesignNode(Newtonsoft.Json.Linq.JObject jObject)
    {
      return ReadDesignNode(jObject, 0);
    }

    /// <summary>
    /// level is 0 for the object passed in and grows by one per "children" array, so level 1 means
    /// a direct child of the root.
    /// </summary>
    private DesignTreeNode ReadDesignNode(Newtonsoft.Json.Linq.JObject jObject, int level)
    {
      string type = ReadString(jObject, "type");
      string role = ReadString(jObject, "role");

      DesignTreeNode node;

      // Type matching ignores case, but the role tests below compare against "2d" exactly, so a
      // null role or "2D" produces a 3d node.
      switch (type.ToLowerInvariant())
      {
        case "design":
          node = DesignTree(jObject);
          break;
        case "folder":
          node = DesignTreeFolderNode(jObject, level == 1);
          break;
        case "resource":
          node = DesignTreeResourceNode(jObject);
          break;
        case "geometry":
          if (role == "2d")
          {
            node = DesignTreeGeometry2dNode(jObject);
          }
          else
          {
            node = DesignTreeGeometry3dNode(jObject);
          }
          break;
        case "view":
          if (role == "2d")
          {
            node = DesignTreeView2dNode();
          }
          else
          {
            node = DesignTreeView3dNode();
          }
          break;
        default:
          // An unrecognized type aborts the whole parse, including any parent objects still being
          // read.
          throw new System.InvalidOperationException($"Unknown type: {type}");
      }

      // Only these three names are handled in the loop; every other property is read by name
      // lookup afterwards.
      foreach (Newtonsoft.Json.Linq.JProperty p in jObject.Properties())
      {
        switch (p.Name.ToLowerInvariant())
        {
          case "children":
            Newtonsoft.Json.Linq.JArray children = (Newtonsoft.Json.Linq.JArray)p.Value;
            // Each child is parsed at level + 1, and the result replaces the empty list set in the
            // constructor; an element that is not an object fails the cast.
            node.Children = children.Select(x => ReadDesignNode((Newtonsoft.Json.Linq.JObject)x, level + 1)).ToList();
            break;
          case "messages":
            Newtonsoft.Json.Linq.JArray messages = (Newtonsoft.Json.Linq.JArray)p.Value;
            node.Messages = messages.Select(x => ReadMessage((Newtonsoft.Json.Linq.JObject)x)).ToList();
            break;
          case "properties":
            Newtonsoft.Json.Linq.JObject properties = (Newtonsoft.Json.Linq.JObject)p.Value;
            // Groups whose value is not an object are dropped, and inner values become their JSON
            // text. For {"Info":{"Pages":3},"flag":true} the result is Info → {Pages → "3"}, with
            // no "flag" entry.
            node.Properties = (from x in properties.Properties()
                               where x.Value is Newtonsoft.Json.Linq.JObject
                               select x).ToDictionary(x => x.Name, x => ((Newtonsoft.Json.Linq.JObject)x.Value).Properties()
                                                                                        .ToDictionary(y => y.Name, y => y.Value.ToString()));
            break;
        }
      }

      // Shared fields are assigned after the type-specific helpers run, so a Role set there is
      // overwritten here with the same "role" value.
      node.Name = ReadString(jObject, "name");
      node.Role = role;
      node.Success = ReadString(jObject, "success");
      node.Guid = ReadString(jObject, "guid");
      node.Status = ReadString(jObject, "status");
      node.Channel = ReadString(jObject, "channel");
      node.Extractor = ReadString(jObject, "extractor");
      node.Version = ReadString(jObject, "version");
      node.Progress = ReadString(jObject, "progress");
      node.InputFileType = ReadString(jObject, "inputFileType");
      node.Order = ReadValue<int>(jObject, "order");
      node.HasThumbnail = ReadValue<bool>(jObject, "hasThumbnail");

      return node;
    }

    /// <summary>
    /// A "message" array is read by position: for ["Missing {0} in {1}", "x", "y", "z"], Text is
    /// the template, Parameter0 is "x", Parameter1 is "y", and "z" is ignored. A scalar message
    /// becomes Text alone.
    /// </summary>
    public Message ReadMessage(Newtonsoft.Json.Linq.JObject jObject)
    {
      Message message = new Message
      {
        Type = ReadString(jObject, "type"),
        Code = ReadString(jObject, "code")
      };

      Newtonsoft.Json.Linq.JProperty p = jObject.Property("message");
      if (p != null)
      {
        if (p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Array)
        {
          Newtonsoft.Json.Linq.JArray messages = (Newtonsoft.Json.Linq.JArray)p.Value;

          if (messages.Count > 0)
          {
            message.Text = messages[0].Value<string>();
          }

          if (messages.Count > 1)
          {
            message.Parameter0 = messages[1].Value<string>();
          }

          if (messages.Count > 2)
          {
            message.Parameter1 = messages[2].Value<string>();
          }
        }
        else
        {
          message.Text = p.Value.Value<string>();
        }
      }

      return message;
    }

    public DesignTree DesignTree(Newtonsoft.Json.Linq.JObject jObject)
    {
      return new DesignTree
      {
        StartedAt = ReadString(jObject, "startedAt"),
        Owner = ReadString(jObject, "owner").SafeUrlDecode_RFC6920(),
        Urn = ReadString(jObject, "urn").SafeUrlDecode_RFC6920()
      };
    }

    /// <summary>
    /// top is true only at level 1, and only then can "otg_manifest" be kept, provided it is a JSON
    /// object; otherwise OtgManifest stays null.
    /// </summary>
    public DesignTreeNode DesignTreeFolderNode(Newtonsoft.Json.Linq.JObject jObject, bool top)
    {
      DesignTreeNode designTreeNode;

      if (top)
      {
        var designTreeTopFolderNode = new DesignTreeTopFolderNode();
        designTreeNode = designTreeTopFolderNode;

        if (jObject.TryGetValue("otg_manifest", StringComparison.OrdinalIgnoreCase, out Newtonsoft.Json.Linq.JToken otgManifestToken))
        {
          if (otgManifestToken is Newtonsoft.Json.Linq.JObject otgManifest)
          {
            designTreeTopFolderNode.OtgManifest = otgManifest;
          }
        }
      }
      else
      {
        designTreeNode = new DesignTreeFolderNode();
      }

      return designTreeNode;
    }

    /// <summary>
    /// Size is null when "size" is absent. Resolution is null when "resolution" is absent, and
    /// otherwise holds each element converted to long.
    /// </summary>
    public DesignTreeNode DesignTreeResourceNode(Newtonsoft.Json.Linq.JObject jObject)
    {
      return new DesignTreeResourceNode
      {
        Role = ReadString(jObject, "role"),
        Urn = ReadString(jObject, "urn"),
        Size = ReadValue<long>(jObject, "size"),
        Resolution = ReadArray<long>(jObject, "resolution"),
        Mime = ReadString(jObject, "mime"),
        Id = ReadString(jObject, "id")
      };
    }

    public DesignTreeNode DesignTreeGeometry2dNode(Newtonsoft.Json.Linq.JObject jObject)
    {
      var designTreeNode = new DesignTreeGeometry2dNode();

      // Fills the shared geometry fields before the 2d-only flag.
      DesignTreeGeometryNode(designTreeNode, jObject);

      designTreeNode.IsVectorPdf = ReadValue<bool>(jObject, "isVectorPDF");

      return designTreeNode;
    }

    public DesignTreeNode DesignTreeGeometry3dNode(Newtonsoft.Json.Linq.JObject jObject)
    {
      var designTreeNode = new DesignTreeGeometry3dNode();

      DesignTreeGeometryNode(designTreeNode, jObject);

      return designTreeNode;
    }

    /// <summary>
    /// View nodes carry no type-specific fields; everything they hold comes from the shared
    /// assignments in ReadDesignNode.
    /// </summary>
    public DesignTreeNode DesignTreeView2dNode()
    {
      return new DesignTreeView2dNode();
    }

    public DesignTreeNode DesignTreeView3dNode()
    {
      return new DesignTreeView3dNode();
    }

    public void DesignTreeGeometryNode(DesignTreeGeometryNode node, Newtonsoft.Json.Linq.JObject jObject)
    {
      node.Units = ReadString(jObject, "units");
      node.IntermediateFile = ReadString(jObject, "intermediateFile");
      node.IntermediateId = ReadString(jObject, "intermediateId");
      node.ViewableId = ReadString(jObject, "viewableID");
    }

    /// <summary>
    /// Returns null for a missing property; a present value is converted by Newtonsoft's
    /// Value&lt;string&gt;.
    /// </summary>
    public string ReadString(Newtonsoft.Json.Linq.JObject jObject, string propertyName)
    {
      Newtonsoft.Json.Linq.JProperty p = GetProperty(jObject, propertyName);

      if (p == null)
      {
        return null;
      }

      return p.Value.Value<string>();
    }

    /// <summary>
    /// Separates absent from present: a missing property yields null, and a present one is
    /// converted to T, so "order": "3" becomes 3.
    /// </summary>
    public T? ReadValue<T>(Newtonsoft.Json.Linq.JObject jObject, string propertyName) where T : struct
    {
      Newtonsoft.Json.Linq.JProperty p = GetProperty(jObject, propertyName);

      if (p == null)
      {
        return null;
      }

      return new T?(p.Value.Value<T>());
    }
    public T[] ReadArray<T>(Newtonsoft.Json.Linq.JObject jObject, string propertyName)
    {
      Newtonsoft.Json.Linq.JProperty p = GetProperty(jObject, propertyName);
      // A present property whose value is not an array fails this cast.
      var array = (Newtonsoft.Json.Linq.JArray)p?.Value;
      if (array == null)
      {
        return null;
      }
      return array.Select(x => x.Value<T>()).ToArray();
    }


    private Newtonsoft.Json.Linq.JProperty GetProperty(Newtonsoft.Json.Linq.JObject jObject, string propertyName)
    {
      // Returns the first property whose name matches ignoring case, or null when none does.
      return jObject.Properties().FirstOrDefault(x => string.Equals(propertyName, x.Name, StringComparison.OrdinalIgnoreCase));
    }
  }

  public class DesignTreeResourceNode : DesignTreeNode
  {
    public string Urn { get; set; }
    public long? Size { get; set; }
    public long[] Resolution { get; set; }
    public string Mime { get; set; }
    public string Id { get; set; }

    public override DesignType Type => DesignType.Resource;
  }

  /// <summary>
  /// Only folders at level 1 are created as this type.
  /// </summary>
  public class DesignTreeTopFolderNode : DesignTreeFolderNode
  {
    public Newtonsoft.Json.Linq.JObject OtgManifest { get; set; }
  }

  public class DesignTreeView2dNode : DesignTreeNode
  {
    public override DesignType Type => DesignType.View;
  }

  public class DesignTreeView3dNode : DesignTreeNode
  {
    public override DesignType Type => DesignType.View;
  }

  /// <summary>
  /// Text and up to two parameters are filled by ReadMessage.
  /// </summary>
  public class Message
  {
    public string Type { get; set; }
    public string Text { get; set; }
    public string Code { get; set; }
    public string Parameter0 { get; set; }
    public string Parameter1 { get; set; }
  }

  /// <summary>
  /// The parser maps JSON types onto these categories, with both view roles sharing View and both
  /// geometry roles sharing Geometry.
  /// </summary>
  public enum DesignType
  {
    Design,
    Folder,
    Resource,
    Geometry,
    View
  }
}
