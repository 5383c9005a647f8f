using Autodesk.Extensions.Json;

namespace Autodesk.Derivatives.Client
{
  /// <summary>
  /// Retention policy for a translated SVF.
  /// </summary>
  public enum RetentionPolicy
  {
    /// <summary>Only available for certain LMV derivative scopes. Designed for derivatives that are produced as part of a live-user session. Derivatives marked as 'transient' do not support incremental translation and will not be available shortly after the guiding session ends. Transient derivatives will neither appear in the manifest nor be available for download. Transient derivatives are visible to the owners of the parent registration and their proxy agents..</summary>
    [JsonEnumString("transient")]
    Transient,

    /// <summary>This policy will provide the highest amount of resources when registering a design. Derivatives marked as 'temporary' will remain active with the underlying children for at least 30 days. After this time has elapsed, derivative data may be removed. There is no guarantee when underlying data is permanently removed. Derivatives will be visible in the owner's manifest until they expire. Ownership of a derivative can be transferred to another owner on request..</summary>
    [JsonEnumString("temporary")]
    Temporary,

    /// <summary>Derivatives marked as 'temporary90' will remain active with the underlying children for at least 90 days. After this time has elapsed, derivative data may be removed. There is no guarantee when underlying data is permanently removed. Derivatives will be visible in the owner's manifest until they expire. Ownership of a derivative can be transferred to another owner on request..</summary>
    [JsonEnumString("temporary90")]
    Temporary90,

    /// <summary>Derivatives marked as 'temporary180' will remain active with the underlying children for at least 180 days. After this time has elapsed, derivative data may be removed. There is no guarantee when underlying data is permanently removed. Derivatives will be visible in the owner's manifest until they expire. Ownership of a derivative can be transferred to another owner on request..</summary>
    [JsonEnumString("temporary180")]
    Temporary180,

    /// <summary>Derivatives marked as 'persistent' will remain active with the underlying children until there is no demand. After this time has elapsed, derivative data may be permanently removed. There is no guarantee when underlying data is permanently removed. Derivatives will be visible in the owner's manifest unless explicitly deleted. This retention policy is no longer supported. The behavior is same as 'temporary' retention policy.</summary>
    [JsonEnumString("persistent")]
    Persistent
  }
}
