namespace Autodesk.Otg.Client.Entities.Stream
{
	/// <summary>
	/// Defines how attribute should be processed.
	/// </summary>
	public enum OtgAttributeType
	{
		/// <summary>
		/// Indicates that the attribute data is of type byte.
		/// </summary>
		Byte = 0,

		/// <summary>
		/// Indicates that the attribute data is of type short.
		/// </summary>
		Short = 1,

		/// <summary>
		/// Indicates that the attribute data is of type bunsigned byte.
		/// </summary>
		UByte = 2,

		/// <summary>
		/// Indicates that the attribute data is of type unsigned short.
		/// </summary>
		UShort = 3,

		/// <summary>
		/// Indicates that the attribute data is of type normalized byte.
		/// </summary>
		ByteNorm = 4,

		/// <summary>
		/// Indicates that the attribute data is of type normalized short.
		/// </summary>
		ShortNorm = 5,

		/// <summary>
		/// Indicates that the attribute data is of type normalized unsigned byte.
		/// </summary>
		UByteNorm = 6,

		/// <summary>
		/// Indicates that the attribute data is of type normalized unsigned short.
		/// </summary>		
		UShortNorm = 7,

		/// <summary>
		/// Indicates that the attribute data is of type float.
		/// </summary>
		Float = 8,

		/// <summary>
		/// Indicates that the attribute data is of type int.
		/// </summary>
		Int = 9,

		/// <summary>
		/// Indicates that the attribute data is of type unsigned int.
		/// </summary>
		UInt = 10
	}
}
