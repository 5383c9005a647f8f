namespace Autodesk.Otg.Client.Entities.Model
{
  /// <summary>
  /// Pairs a database id with an OTG tracking id as two public fields.
  /// </summary>
  public class OtgDatabaseIdMapping
  {
    public int DatabaseId;
    public int OtgTrackingId;
  }

}
