namespace Autodesk.Otg.Client.Entities.Manifest
{
	/// <summary>
	/// <para>
	/// This enum represents the different types of properties found in an <see cref="OtgAsset"/> metadata object.
	/// </para>
	/// <para>
	/// The type bytes are usually saved along with the name bytes in a single line.
	/// </para>
	/// <example>
	/// For instance, if we would like to represent the <see cref="OtgPropertyAttributes"/> type we would 
	/// write the following in Swift:
	/// <![CDATA[
	/// AttributeType.PropertyAttributes.rawValue.append(",\(sharedObjectPropertyAttributesFileName)")
	/// ]]>
	/// </example>
	/// </summary>
	public enum OtgAssetType
	{
		/// <summary>
		/// Represents an unknown meta data type.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Represents property attributes.
		/// </summary>
		PropertyAttributes = 1,

		/// <summary>
		/// Represents property values.
		/// </summary>
		PropertyValues = 2,

		/// <summary>
		/// Represents an property attribute value buffer.
		/// </summary>
		PropertyAttributeValueBuffer = 3,

		/// <summary>
		/// Represents a property attribute value offsets buffer.
		/// </summary>
		PropertyAttributeValueOffsets = 4,

		/// <summary>
		/// Represents OTG ID to LMV ID mapping data.
		/// </summary>
		OtgToLmvIdMapping = 5,

		/// <summary>
		/// Represents a list of external IDs that identify specific instances of a renderable 
		/// object in a file.
		/// </summary>
		ExternalIds = 6
	}
}
