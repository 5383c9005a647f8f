using System;

namespace Autodesk.Otg.Client.Entities.Stream
{
	/// <summary>
	/// Renderer options associated with each fragment.
	/// </summary>
	[Flags]
	public enum OtgFragmentOptions : uint
	{
		/// <summary>
		/// None of the flags are set.
		/// </summary>
		None,

		/// <summary>
		/// Hides the renderer for any given reason.
		/// </summary>
        Hidden = 0x01
    }
}
