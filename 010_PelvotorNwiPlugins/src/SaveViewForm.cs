/*
 * Hosts the save-view web page in a dialog that the page drives through a SaveViewHostObject
 * registered under the script name HostObject. The page pulls the token and the FileVersions the
 * caller set. It then closes the form by saving, cancelling or choosing local, and these set
 * Result and, on save, Data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
    public class SaveViewForm : Form, ISaveViewHostObjectCB
    {
        /// <summary>
        /// Stays Cancel when the page cancels or the user closes the window.
        /// </summary>
        public SaveViewResult Result { get; private set; } = SaveViewResult.Cancel;

        public SaveViewForm(Uri target, string errorHtml)
        {
            InitializeComponent();

            var hostObject = new SaveViewHostObject(this);
            _browserControl = new WebViewBrowserControl(target, errorHtml, "HostObject", hostObject);
            _browserControl.Dock = DockStyle.Fill;
            Controls.Add(_browserControl);
        }

        string ISaveViewHostObjectCB.GetToken() => BrowserApplication.Instance.Application.GetToken();
        string ISaveViewHostObjectCB.GetFileVersions() => Json.Serialise(FileVersions);
        /// <summary>
        /// Data is parsed before Result becomes OK, so a parse exception leaves the form open with
        /// Result still Cancel.
        /// </summary>
        void ISaveViewHostObjectCB.OnSave(string data)
        {
            Data = Json.Deserialise<SaveViewData>(data);
            Result = SaveViewResult.OK;
            Close();
        }

        void ISaveViewHostObjectCB.OnCancel() => Close();

        void ISaveViewHostObjectCB.OnLocal()
        {
            Result = SaveViewResult.Local;
            Close();
        }

        public FileVersionCollection FileVersions { get; set; }
        public SaveViewData Data { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                _browserControl?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// MinimumSize adds the window border to a 400 by 508 client area, so the page always keeps
        /// at least that much room.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // SaveViewForm
            //
            this.Name = "SaveViewForm";
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(600, 608);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(400 + this.Size.Width - this.ClientSize.Width, 508 + this.Size.Height - this.ClientSize.Height);
            this.ShowIcon = false;
            this.ResumeLayout(false);
        }

        private WebViewBrowserControl _browserControl;

        private System.ComponentModel.IContainer components;
    }
}
