namespace Autodesk.Otg.Client.Entities.Stream
{
	/// <summary>
	/// <para>
	/// Indicates that some control data that is related to the bounding box. Even if none of the flags are set the value can 
	/// be set to flat indicating that the bounding box is a been processed.
	/// </para>
	/// </summary>
	public enum OtgBoundingBoxFlags : byte
	{
		/// <summary>
		/// <para>
		/// None of the flags are set.
		/// </para>
		/// </summary>
		None = 0,

		/// <summary>
		/// <para>
		/// Defines a bounding box that should be considered for deletion, overriding the default strategy. This prevents more 
		/// aggressive approaches that might otherwise cause higher GPU memory load when surrounding objects are 
		/// rendered.
		/// </para>
		/// </summary>
		Transparent = 1,
	}
}
