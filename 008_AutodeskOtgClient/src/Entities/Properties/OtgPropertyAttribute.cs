/*
 * Describes one property attribute: its name, raw category string, value type, unit, description,
 * display name, flags and display precision. KnownCategory maps the category through a fixed table
 * of double-underscore names and returns Unknown for anything else. ToString returns the name for
 * display and debugging.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Autodesk.Otg.Client.Entities.Properties
{
  [DebuggerDisplay ("Name = {Name}, Category = {Category}")]
  public sealed partial class OtgPropertyAttribute
  {
    /// <summary>
    /// Keys must match Category exactly under the default case-sensitive comparer; unlike the
    /// distance-unit lookup, no lowercasing or trimming happens first.
    /// </summary>
    private readonly static IReadOnlyDictionary<string, OtgPropertyAttributeCategory> KNOWN_CATEGORIES
      = new Dictionary<string, OtgPropertyAttributeCategory>
        {
          { "__name__", OtgPropertyAttributeCategory.Name },
          { "__parent__", OtgPropertyAttributeCategory.Parent },
          { "__child__", OtgPropertyAttributeCategory.Child },
          { "__instanceof__", OtgPropertyAttributeCategory.InstanceOf },
          { "__hastable__", OtgPropertyAttributeCategory.HasTable },
          { "__internalref__", OtgPropertyAttributeCategory.InternalRef },
          { "__externalref__", OtgPropertyAttributeCategory.ExternalRef },
          { "__document__", OtgPropertyAttributeCategory.Document },
          { "__hyperlink__", OtgPropertyAttributeCategory.Hyperlink },
          { "__node_flags__", OtgPropertyAttributeCategory.NodeFlags },
          { "__viewable_in__", OtgPropertyAttributeCategory.ViewableIn },
        };


    public string Name
    {
      get; set;
    }


    public string Category
    {
      get; set;
    }


    public OtgPropertyAttributeCategory KnownCategory
    {
      get
      {
        // A null Category is looked up as the empty string, which is not a key, so it gives
        // Unknown.
        if (!KNOWN_CATEGORIES.TryGetValue (this.Category ?? string.Empty, out var result))
        {
          return OtgPropertyAttributeCategory.Unknown;
        }

        return result;
      }
    }


    public OtgPropertyAttributeType Type
    {
      get; set;
    }


    public string Unit
    {
      get; set;
    }


    public string Description
    {
      get; set;
    }


    public string DisplayName
    {
      get; set;
    }


    public OtgPropertyAttributeFlags Flags
    {
      get; set;
    }


    public int DisplayPrecision
    {
      get; set;
    }


    /// <inheritdoc />
    public override string ToString ()
    {
      // Returns null when Name is unset.
      return this.Name;
    }
  }
}
