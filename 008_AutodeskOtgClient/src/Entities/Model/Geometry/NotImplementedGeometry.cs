/*
 * Placeholder geometry that only records which geometry type it was given, with no vertex or index
 * data.
 */
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Entities.Model.Geometry
{
  public sealed class NotImplementedGeometry : IOtgGeometry
  {
    public OtgGeometryType Type
    {
      get;
    }


    public NotImplementedGeometry(OtgGeometryType geometryType)
    {
      this.Type = geometryType;
    }
  }
}
