namespace Autodesk.Otg.Client.Entities.Stream
{
	/// <summary>
	/// Defines the attribute named used to match against a data type.
	/// </summary>
	public enum OtgAttributeName : byte
	{
		/// <summary>
		/// Indicates an index attribute.
		/// </summary>
		Index = 0x00,

		/// <summary>
		/// Indicates an edge index attribute.
		/// </summary>
		IndexEdges = 0x01,

		/// <summary>
		/// Indicates a position (vertex) attribute.
		/// </summary>
		Position = 0x02,

		/// <summary>
		/// Indicates a normal attribute.
		/// </summary>
		Normal = 0x03,

		/// <summary>
		/// Indicates a texture UV (vertex) attribute.
		/// </summary>
		TextureUv = 0x04,

		/// <summary>
		/// Indicates a color attribute.
		/// </summary>
		Color = 0x05,

		/// <summary>
		/// Indicates an attribute slot that carries no data.
		/// </summary>
		Unused = 0xFF
	}
}
