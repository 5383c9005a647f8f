/*
 * Holds a triangle mesh as separate lists for vertices, normals, indexes, edge indexes, UVs and
 * colours, each starting empty and filled by the caller.
 */
using System.Collections.Generic;
using System.Numerics;
using Autodesk.Otg.Client.Entities.Stream;

namespace Autodesk.Otg.Client.Entities.Model.Geometry
{
  public sealed class OtgTriangleGeometry : IOtgGeometry
  {
    /// <summary>
    /// Fixed at Triangles whatever the lists hold, so callers can branch on Type before casting.
    /// </summary>
    public OtgGeometryType Type
    {
      get
      {
        return OtgGeometryType.Triangles;
      }
    }


    public IList<Vector3> Vertices
    {
      get;
    } = new List<Vector3>();


    public IList<Vector3> Normals
    {
      get;
    } = new List<Vector3>();


    public IList<int> Indexes
    {
      get;
    } = new List<int>();


    public IList<int> EdgeIndexes
    {
      get;
    } = new List<int>();


    public IList<Vector2> UVs
    {
      get;
    } = new List<Vector2>();


    public IList<Vector3> Colors
    {
      get;
    } = new List<Vector3>();
  }
}
