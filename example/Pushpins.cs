// The example host's view input and overlay for push pins (issue J5): clicks and drags in view
// pixels through the host stand-in's view, the overlay rendered over the view's image (summary and
// PNG), the camera, a page call that returns later, and a screenshot's data URL in short.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Pelvotor.Api;
using Newtonsoft.Json;
using Host = Autodesk.Pelvotor.Api.Application;

namespace Pelvotor.Example
{
    static class Pushpins
    {
        static View View => Host.MainDocument.ActiveView;

        static int[] Numbers(string argument) => argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();

        /// <summary>"x y [button]": press and release; which plug-in took each.</summary>
        public static string Click(string argument)
        {
            var n = Numbers(argument);
            var button = (ushort)(n.Length > 2 ? n[2] : 1);
            var down = View.MouseDown(n[0], n[1], button);
            var up = View.MouseUp(n[0], n[1], button);
            return $"down: {down ?? "not taken"}, up: {up ?? "not taken"}; tool: {Host.MainDocument.Tool.Value} {Host.MainDocument.Tool.CustomToolPluginId}";
        }

        /// <summary>"x1 y1 x2 y2": press, four drag steps, release at the end point.</summary>
        public static string Drag(string argument)
        {
            var n = Numbers(argument);
            var down = View.MouseDown(n[0], n[1]);
            string drag = null;
            for (int i = 1; i <= 4; i++) drag = View.MouseDrag(n[0] + (n[2] - n[0]) * i / 4, n[1] + (n[3] - n[1]) * i / 4) ?? drag;
            var up = View.MouseUp(n[2], n[3]);
            return $"down: {down ?? "not taken"}, drag: {drag ?? "not taken"}, up: {up ?? "not taken"}";
        }

        /// <summary>Renders the overlay over the view's image; prints what was drawn and saves the image as PNG when a path is given.</summary>
        public static string Overlay(string path)
        {
            var image = View.GenerateImage(ImageGenerationStyle.Rendered, View.Width, View.Height, true);
            var graphics = View.RenderOverlay(image);
            if (path != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                image.Save(path, ImageFormat.Png);
            }
            return graphics.Summary() + (path != null ? "\nsaved " + path : "");
        }

        public static string Camera()
        {
            var vp = View.CreateViewpointCopy();
            return $"position {vp.Position}, looking at {vp.Position.Add(vp.ViewDirection.Multiply(vp.FocalDistance))}, up {vp.UpDirection}, {vp.Projection} {vp.HeightField:0.###}; pivot {View.Pivot?.ToString() ?? "none"}";
        }

        /// <summary>Lets the session go on while the page waits; prints the answer when it comes.</summary>
        public static string Later(Task<object> call)
        {
            call.ContinueWith(t => Console.WriteLine("  (page call returned) " + (t.IsCanceled ? "cancelled" : t.IsFaulted ? "! " + t.Exception.InnerException.Message : JsonConvert.SerializeObject(t.Result))),
                TaskScheduler.FromCurrentSynchronizationContext());
            return "called; the page waits for the answer";
        }

        /// <summary>The data URL's head and length, and the size of the JPEG it holds.</summary>
        public static Task<object> Screenshot(Task<object> call) => call.ContinueWith(t =>
        {
            var url = (string)t.Result;
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(url.Substring(url.IndexOf(',') + 1)))))
                return (object)$"{url.Substring(0, 40)}... ({url.Length} chars; {(image.RawFormat.Equals(ImageFormat.Jpeg) ? "JPEG" : image.RawFormat.ToString())} {image.Width}x{image.Height})";
        });
    }
}
