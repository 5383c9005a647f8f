/*
 * Derives a model id by prefixing the file name, so "a.nwd" becomes "id-for-a.nwd" and equal names
 * share an id.
 */
using Autodesk.Pelvotor.Api;

namespace Pelvotor.Nwi.Plugins
{
    internal static class ModelUtils
    {
        public static string IdForModel(Model model)
        {
            return IdForModelFileName(model.FileName);
        }

        public static string IdForModelFileName(string fileName)
        {
            return "id-for-" + fileName;
        }
    }
}
