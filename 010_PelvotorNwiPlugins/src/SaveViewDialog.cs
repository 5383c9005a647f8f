/*
 * Shows the save-view web page in a modal SaveViewForm centered on the main window and returns how
 * the user closed it. The out data is what the form holds on close, which stays null unless the
 * page saved.
 */
using System.Windows.Forms;
using Autodesk.BIM360.DesktopIssues.DTO;
using Autodesk.Pelvotor.Api;

namespace Pelvotor.Nwi.Plugins
{
    public static class SaveViewDialog
    {
        public static SaveViewResult ShowModal(FileVersionCollection fileVersions, out SaveViewData data)
        {
            var target = BrowserApplication.Instance.Application.BuildUILocation("saveView", false);
            var errorHtml = Utils.GetErrorHtml(target.Host);

            using (var form = new SaveViewForm(target, errorHtml))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.FileVersions = fileVersions;
                form.ShowDialog(Autodesk.Pelvotor.Api.Application.Gui.MainWindow);
                data = form.Data;
                return form.Result;
            }
        }
    }
}
