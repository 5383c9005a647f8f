/*
 * Opens the status-mapping web page in a modal StatusMappingForm centered on the main window, with
 * an error page built from the target host, and disposes the form once it closes; nothing is
 * returned.
 */
using System.Windows.Forms;
using Autodesk.Pelvotor.Api;

namespace Pelvotor.Nwi.Plugins
{
    public static class StatusMappingDialog
    {
        public static void ShowModal()
        {
            var target = BrowserApplication.Instance.Application.BuildUILocation("StatusMapping", false);
            var errorHtml = Utils.GetErrorHtml(target.Host);
            
            using (var form = new StatusMappingForm(target, errorHtml))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(Autodesk.Pelvotor.Api.Application.Gui.MainWindow);
            }
        }
    }
}
