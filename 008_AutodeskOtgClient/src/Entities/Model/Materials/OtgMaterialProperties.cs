/*
 * Groups material properties by value kind, each a dictionary keyed by property name whose entries
 * wrap a values array; all five dictionaries start empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Autodesk.Otg.Client.Entities.Model.Materials
{
  public sealed class OtgMaterialProperties
  {
    [JsonPropertyName ("integers")]
    public IDictionary<string, OtgPropertyValues<int>> Integers
    {
      get; set;
    } = new Dictionary<string, OtgPropertyValues<int>>();


    [JsonPropertyName ("booleans")]
    public IDictionary<string, OtgPropertyValues<bool>> Booleans
    {
      get; set;
    } = new Dictionary<string, OtgPropertyValues<bool>>();


    /// <summary>
    /// Scalars use the subclass that adds a units string to the float values, unlike the other
    /// kinds.
    /// </summary>
    [JsonPropertyName ("scalars")]
    public IDictionary<string, OtgScalarPropertyValues> Scalars
    {
      get; set;
    } = new Dictionary<string, OtgScalarPropertyValues>();


    /// <summary>
    /// Each colour entry holds an array of OtgColor objects read from "r", "g", "b" and "a" fields.
    /// </summary>
    [JsonPropertyName ("colors")]
    public IDictionary<string, OtgPropertyValues<OtgColor>> Colors
    {
      get; set;
    } = new Dictionary<string, OtgPropertyValues<OtgColor>>();


    [JsonPropertyName ("uris")]
    public IDictionary<string, OtgPropertyValues<string>> Uris
    {
      get; set;
    } = new Dictionary<string, OtgPropertyValues<string>>();
  }
}
