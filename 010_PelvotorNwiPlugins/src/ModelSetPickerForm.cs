/*
 * Hosts a web page in a browser control that fills the form and lets the page script call back
 * into the form. The form hands a ModelSetPickerHostObject, bound to itself, to the control under
 * the name "HostObject". The page's calls come back through the IModelSetPickerHostObjectCB
 * members. Token, sign-in, browser launch and model list requests go to
 * BrowserApplication.Instance.Application. The page reads Data and Mode through GetData and
 * GetMode, and OnOpen or OnCancel writes Data back and closes the form with OK or Cancel.
 */
using System;
using System.Windows.Forms;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelSetPickerForm : Form, IModelSetPickerHostObjectCB
    {
        private WebViewBrowserControl _browserControl;
        private System.ComponentModel.IContainer components;

        public ModelSetPickerForm(Uri target, string errorHtml)
        {
            // Both start empty, so the page gets "" rather than null unless a caller assigns them
            // first.
            Data = string.Empty;
            Mode = string.Empty;
            InitializeComponent();

            // The host object needs this form as its callback target, so it is created before the
            // browser control that exposes it.
            var hostObject = new ModelSetPickerHostObject(this);
            _browserControl = new WebViewBrowserControl(
                target, errorHtml, "HostObject", hostObject);
            _browserControl.Dock = DockStyle.Fill;
            Controls.Add(_browserControl);
        }

        #region IModelSetPickerHostObjectCB
        string IModelSetPickerHostObjectCB.GetToken() { return BrowserApplication.Instance.Application.GetToken(); }
        bool IModelSetPickerHostObjectCB.IsSignedIn() { return BrowserApplication.Instance.Application.IsSignedIn(); }
        string IModelSetPickerHostObjectCB.SignIn() { return BrowserApplication.Instance.Application.SignIn(); }
        string IModelSetPickerHostObjectCB.GetData() { return Data; }
        string IModelSetPickerHostObjectCB.GetMode() { return Mode; }

        void IModelSetPickerHostObjectCB.OnCancel(string data)
        {
            // Data is stored before closing, so a caller that reads Data after the dialog returns
            // sees the page's value.
            Data = data;
            Close();
            DialogResult = DialogResult.Cancel;
        }

        void IModelSetPickerHostObjectCB.OnOpen(string data)
        {
            Data = data;
            Close();
            DialogResult = DialogResult.OK;
        }

        void IModelSetPickerHostObjectCB.LaunchBrowser(string url, bool sign)
        {
            BrowserApplication.Instance.Application.LaunchBrowser(url, sign);
        }

        string IModelSetPickerHostObjectCB.GetModels()
        {
            // Returns the models as a JSON string for the page script.
            return Json.Serialise(BrowserApplication.Instance.Application.GetModels());
        }
        #endregion IModelSetPickerHostObjectCB

        public string Data { get; set; }
        public string Mode { get; set; }

        /// <summary>
        /// The browser control is disposed explicitly, and only on the disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (_browserControl != null)
                {
                    _browserControl.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The minimum size adds the frame size (Size minus ClientSize) to an 850 by 448 client
        /// area, so it constrains the client area rather than the outer window.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "ModelSetPickerForm";
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1000, 606);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(
                850 + Size.Width - ClientSize.Width,
                448 + Size.Height - ClientSize.Height);
            ShowIcon = false;
            ResumeLayout(false);
        }
    }
}
