using System.Runtime.Serialization;

namespace Autodesk.Otg.Client.Entities.Manifest
{
    /// <summary>
    /// Defines values that can be used to indicate conversion status
    /// </summary>
    public enum OtgConversionStatus
    {
        /// <summary>
        /// Conversion is awaiting processing
        /// </summary>
        [EnumMember(Value = "pending")]
        Pending,

        /// <summary>
        /// Conversion is being processed
        /// </summary>
        [EnumMember(Value = "inprogress")]
        Inprogress,

        /// <summary>
        /// Conversion has completed successfully
        /// </summary>
        [EnumMember(Value = "success")]
        Success,

        /// <summary>
        /// Conversion has failed
        /// </summary>
        [EnumMember(Value = "failed")]
        Failed,

        /// <summary>
        /// Conversion status is not known
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown = -1
    }
}
