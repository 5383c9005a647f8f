using System;

namespace Autodesk.Otg.Client.Entities.Properties
{
	/// <summary>
	/// <para>
	/// Property attribute flags provide a mean to control how attribute entries should be treated.
	/// </para>
	/// </summary>
	[Flags]
	public enum OtgPropertyAttributeFlags
	{
		/// <summary>
		/// <para>
		/// None of the flags apply.
		/// </para>
		/// </summary>
		None = 0x00,

		/// <summary>
		/// <para>
		/// Hide this attribute for users.
		/// </para>
		/// </summary>
		Hidden = 0x01,

        /// <summary>
        /// <para>
        /// Do not index this property.
        /// </para>
        /// </summary>
        DontIndex = 0x02,

		/// <summary>
		/// <para>
		/// Store in OTG as a separate attribute. If not set the property maybe stored with in PDB as well.
		/// </para>
		/// </summary>
		DirectStorage = 0x04,

		/// <summary>
		/// <para>
		/// The property value is read only.
		/// </para>
		/// </summary>
		ReadOnly = 0x08,
	}
}
