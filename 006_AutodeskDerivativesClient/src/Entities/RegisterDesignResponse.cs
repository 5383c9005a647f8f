namespace Autodesk.Derivatives.Client.Entities
{
  /// <summary>An object describing the result of a call to register a design using the Design Automation API.</summary>
  public enum RegisterDesignResponse
  {
    /// <summary>Indicates that the given design was newly registered with Model Derivative.</summary>
    NewlyRegistered,
    /// <summary>Indicates that the given design was already registered with Model Derivative, and based on the given parameters does not need to be re-registered.</summary>
    AlreadyRegistered
  }
}
