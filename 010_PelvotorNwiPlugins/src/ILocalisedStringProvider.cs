namespace Pelvotor.Nwi.Plugins
{
    // Interface to decouple retrieval of localised strings.
    public interface ILocalisedStringProvider
    {
        /// <summary>
        /// Returns the localised text for a string id.
        /// </summary>
        string GetString(string id);
    }
}
