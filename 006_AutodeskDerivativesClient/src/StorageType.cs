namespace Autodesk.Derivatives.Client
{
  /// <summary>
  /// Storage Type of the source file.
  /// </summary>
  public enum StorageType
  {
    /// <summary>Indicates that the source file is directly uploaded from OSS. no CopyTo is called in this case.</summary>
    OSS,

    /// <summary>Indicates that the source file is in S3, and will be copied using the given signed URL from S3.</summary>
    S3
  }
}
