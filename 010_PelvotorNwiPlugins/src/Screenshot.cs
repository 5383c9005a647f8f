/*
 * Renders a bitmap at the view's current pixel size, either of the view itself in rendered style
 * or the image the clash tests data produces for one clash result.
 */
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;

using System.Drawing;

namespace Pelvotor.Nwi.Plugins
{
    public static class Screenshot
    {
        private const int MaxScreenshotDimension = 0;
        public static Bitmap GenerateScreenshot(View view)
        {
            var (width, height) = GetWidthHeight(view);
            return view.GenerateImage(ImageGenerationStyle.Rendered, width, height, true);
        }

        public static Bitmap GenerateScreenshot(View view, IClashResult clash)
        {
            var (width, height) = GetWidthHeight(view);
            // The view supplies only the width and height here; the image itself comes from the
            // main document's clash tests data for the given result, not from the view.
            return Autodesk.Pelvotor.Api.Application.MainDocument.GetClash().TestsData.TestsImageForResult(clash, ImageGenerationStyle.Rendered, width, height);
        }

        private static (int width, int height) GetWidthHeight(View view)
        {
            return (view.Width, view.Height);
        }
   }
}
