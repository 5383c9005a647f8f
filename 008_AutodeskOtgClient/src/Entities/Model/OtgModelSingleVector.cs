/*
 * Wraps the JSON "XYZ" float array and converts it to a Vector3 through an extension method each
 * time Marshaled is read.
 */
using System.Numerics;
using System.Text.Json.Serialization;
using Autodesk.Extensions.Numerics.Vectors;

namespace Autodesk.Otg.Client.Entities.Model
{
  public sealed class OtgModelSingleVector
  {
    [JsonPropertyName ("XYZ")]
    public float [] Vector
    {
      get; set;
    }


    [JsonIgnore]
    public Vector3 Marshaled
    {
      get
      {
        return this.Vector.ToVector3 ();
      }
    }
  }
}
