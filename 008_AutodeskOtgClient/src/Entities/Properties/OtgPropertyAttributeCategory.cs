namespace Autodesk.Otg.Client.Entities.Properties
{
	/// <summary>
	/// <para>
	/// A class that defines supported attribute categories. Attribute categories can be seen as a tag that reflect the 
	/// use of the categorized value. More than one category can be set on an attribute object. <see cref="OtgPropertyAttribute"/> 
	/// objects should have at least one category, but can have more.
	/// </para>
	/// </summary>
	public enum OtgPropertyAttributeCategory
	{
		/// <summary>
		/// <para>
		/// Uses when a category is not known.
		/// </para>
		/// </summary>
		Unknown,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute is a name.
		/// </para>
		/// </summary>
		Name,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute links a parent object. The attribute value is supposed to be the database 
		/// ID (dbId) of the parent object.
		/// </para>
		/// <para>
		/// Usually, attributes of this type are not actually stored with the actual data, but are rather calculated and 
		/// added on demand. For instance, when data is prepared for the Model Derivative service this attribute is 
		/// added and indexed, but isn't part of the underlying OTG tools and Revit plugin API.
		/// </para>
		/// </summary>
		Parent,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute links a child object. The attribute value is supposed to be the database 
		/// ID (dbId) of the child object.
		/// </para>
		/// <para>
		/// Usually, attributes of this type are not actually stored with the actual data, but are rather calculated and 
		/// added on demand. For instance, when data is prepared for the Model Derivative service this attribute is 
		/// added and indexed, but isn't part of the underlying OTG tools and Revit plugin API.
		/// </para>
		/// </summary>
		Child,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute links a object template. The attribute value is supposed to be the database 
		/// ID (dbId) of the template object.
		/// </para>
		/// </summary>
		InstanceOf,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute has a link to a lookup table.
		/// </para>
		/// </summary>
		HasTable,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute defines an internal reference to some other object.
		/// </para>
		/// </summary>
		InternalRef,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute defines an external reference to some other object.
		/// </para>
		/// <para>
		/// Usually, attributes of this type are not actually stored with the actual data, but are rather calculated and 
		/// added on demand. For instance, when data is prepared for the Model Derivative service this attribute is 
		/// added and indexed, but isn't part of the underlying OTG tools and Revit plugin API.
		/// </para>
		/// </summary>
		ExternalRef,

		/// <summary>
		/// <para>
		/// Uses to indicate that an attribute is a document.
		/// </para>
		/// </summary>
		Document,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute is a hyper link.
		/// </para>
		/// </summary>
		Hyperlink,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute represents node flags. The node flags attribute value is the 
		/// <see cref="OtgPropertyNodeFlags"/>.
		/// </para>
		/// </summary>
		NodeFlags,

		/// <summary>
		/// <para>
		/// Used to indicate that an attribute binds the ID of an object with its derivative files (OTG stream, PDB, others).
		/// </para>
		/// </summary>
		ViewableIn
	}
}
