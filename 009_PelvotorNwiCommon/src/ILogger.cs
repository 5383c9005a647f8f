/*
 * Declares a one-method sink that takes text a line at a time.
 */
namespace Pelvotor.Nwi.Common
{
    public interface ILogger
    {
        void LogLine(string line);
    }
}
