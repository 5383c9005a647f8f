namespace Autodesk.Otg.Client.Entities.Stream
{
	/// <summary>
	/// A class for defining supported geometry types. Here follows an overview of the supported geometry types and their 
	/// origins.
	/// </summary>
	public enum OtgGeometryType : ushort
	{
		/// <summary>
		/// <para>
		/// REVIT_GEOM_TRIANGLES [0]             defines a mesh, typically from Revit.
		/// SWC_INF1_GEOM_RENDER_TRIANGLES [0]   defines a mesh, typically from SWC.
		/// SWC_INF2_GEOM_RENDER_TRIANGLES [0]   defines a mesh, typically from SWC.
		/// DWG_2004_ENT_SOLID [0]               defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_3DSOLID [0]             defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_REGION [0]              defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_LWPOLYLINE [0]          defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_POLYLINE [0]            defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_ACAD_PROXY_ENTITY [0]   defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_SURFACE [0]             defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_SUN [0]                 defines a mesh, typically from Civil3D.
		/// </para>
		/// </summary>
		Triangles = 0,

		/// <summary>
		/// <para>
		/// REVIT_GEOM_LINES [1]                 defines a mesh, typically from Revit.
		/// SWC_INF1_GEOM_RENDER_LINES [1]       defines a mesh, typically from SWC.
		/// SWC_INF2_GEOM_RENDER_LINES [1]       defines a mesh, typically from SWC.
		/// DWG_2004_ENT_REGION [1]              defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_LWPOLYLINE [1]          defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_POLYLINE [1]            defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_ACAD_PROXY_ENTITY [1]   defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_SURFACE [1]             defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_SUN [1]                 defines a mesh, typically from Civil3D.
		/// </para>
		/// </summary>
		Lines,

		/// <summary>
		/// <para>
		/// DWG_2004_ENT_POINT [2]               defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_ACAD_PROXY_ENTITY [2]   defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_SUN [2]                 defines a mesh, typically from Civil3D.
		/// </para>
		/// </summary>
		Points,

		/// <summary>
		/// <para>
		/// DWG_2004_ENT_ACAD_PROXY_ENTITY [3]   defines a mesh, typically from Civil3D.
		/// DWG_2004_ENT_SUN [3]                 defines a mesh, typically from Civil3D.
		/// </para>
		/// </summary>
		WideLines
	}
}
