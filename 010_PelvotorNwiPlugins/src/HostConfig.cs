namespace Pelvotor.Nwi.Plugins
{
  /// <summary>
  /// Host config.
  /// </summary>
  public class HostConfig
  {
    public string Url { get; set; }
    public string Label { get; set; }
  }
}
