namespace Autodesk.Otg.Client.Entities.Properties
{
	/// <summary>
	/// <para>
	/// This enum is used when adding property iterator flags during property 
	/// processing / exporting.
	/// </para>
	/// </summary>
	public enum OtgPropertyNodeFlags
	{
		/// <summary>
		/// <para>
		/// Indicates that the object relates to an assembly. Being an assembly node provides means to reference other 
		/// objects in the design through a link, think of it as a placeholder within the design. Such a node may or may not 
		/// have children.
		/// </para>
		/// </summary>
		NODE_TYPE_ASSEMBLY = 0,

		/// <summary>
		/// <para>
		/// Indicates that the object relates to a insert. It is an instance of a block or a place holder symbol. In Revit this 
		/// indicated an instance.
		/// </para>
		/// </summary>
		NODE_TYPE_INSERT = 1,

		/// <summary>
		/// <para>
		/// Indicates that the object relates to a layer. In Revit this indicated an Level.
		/// </para>
		/// </summary>
		NODE_TYPE_LAYER = 2,

		/// <summary>
		/// <para>
		/// Indicates that the object relates to a collection.
		/// </para>
		/// </summary>
		NODE_TYPE_COLLECTION = 3,

		/// <summary>
		/// <para>
		/// Indicates that the object relates to a composite. In Revit this indicated a wall.
		/// </para>
		/// </summary>
		NODE_TYPE_COMPOSITE = 4,

		/// <summary>
		/// <para>
		/// Represents the root node. In Revit this indicated a view.
		/// </para>
		/// </summary>
		NODE_TYPE_MODEL = 5,

		/// <summary>
		/// <para>
		/// A part of a composite. Provides a geometric representation. In Revit this indicated walls, floors, ceilings etc.
		/// </para>
		/// </summary>
		NODE_TYPE_GEOMETRY = 6,

		/// <summary>
		/// <para>
		/// The last mask value. It exists primarily to test higher bits for validity.
		/// </para>
		/// </summary>
		NODE_TYPE_LAST = 7
	}
}
