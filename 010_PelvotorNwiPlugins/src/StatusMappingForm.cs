/*
 * Shows a web page in a dialog and answers the page's calls back to the host. The page reaches a
 * `StatusMappingHostObject` registered under the name "HostObject". That object forwards each call
 * to this form's explicit interface methods. Those methods pass sign-in, browser and help requests
 * to the application and status-map requests to the `StatusMap` singleton, returning results to
 * the page as JSON strings. Dialog data is persisted as `StatusMapping.txt` under the application
 * cache path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.BIM360.DesktopIssues.DTO;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Plugins
{
  public class StatusMappingForm : Form, IStatusMappingHostObjectCB
  {
    private WebViewBrowserControl _browserControl;
    private System.ComponentModel.IContainer components;

    public StatusMappingForm(Uri target, string errorHtml)
    {
      InitializeComponent();
      var hostObject = new StatusMappingHostObject(this);
      // Passing the form as the callback means every page call ends up in the
      // `IStatusMappingHostObjectCB` members below.
      _browserControl = new WebViewBrowserControl(target, errorHtml, "HostObject", hostObject)
      {
        Dock = DockStyle.Fill
      };
      Controls.Add(_browserControl);
    }

    private string GetSettingsFilePath()
    {
      return Path.Combine(BrowserApplication.Instance.CachePath, "StatusMapping.txt");
    }

    private IOResponse<StatusMappingDialogData> LoadDialogData()
    {
      // `Success` becomes true only if the try block finishes; on an exception the message is
      // logged and the response is returned with `Success` false.
      var response = new IOResponse<StatusMappingDialogData>() { Success = false };
      try
      {
        var filePath = GetSettingsFilePath();
        response.FilePath = filePath;
        // A missing file is not a failure: the response has `Success` true and `Data` left unset.
        if (File.Exists(filePath))
        {
          var fileContent = File.ReadAllText(filePath);
          var dialogData = Json.Deserialise<StatusMappingDialogData>(fileContent);
          response.Data = dialogData;
        }
        response.Success = true;
      }
      catch (Exception e)
      {
        Utils.AssertAndLog("Failed to load status mapping dialog data:\n" + e.Message);
      }
      return response;
    }

    private IOResponse<StatusMappingDialogData> SaveDialogData(string dataJson)
    {
      var response = new IOResponse<StatusMappingDialogData>() { Success = false };
      try
      {
        // Parsing before writing means malformed JSON throws before the file is touched, and the
        // file holds the re-serialised form rather than the raw input.
        var dialogData = Json.Deserialise<StatusMappingDialogData>(dataJson);
        var filePath = GetSettingsFilePath();
        response.FilePath = filePath;
        var fileDir = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(fileDir))
        {
          Directory.CreateDirectory(fileDir);
        }
        File.WriteAllText(filePath, Json.Serialise(dialogData));
        response.Success = true;
      }
      catch (Exception e)
      {
        Utils.AssertAndLog("Failed to save status mapping dialog data:\n" + e.Message);
      }
      return response;
    }

    string IStatusMappingHostObjectCB.GetToken()
    {
      return BrowserApplication.Instance.Application.GetToken();
    }

    bool IStatusMappingHostObjectCB.IsSignedIn()
    {
      return BrowserApplication.Instance.Application.IsSignedIn();
    }

    string IStatusMappingHostObjectCB.SignIn()
    {
      return BrowserApplication.Instance.Application.SignIn();
    }

    string IStatusMappingHostObjectCB.GetDialogData()
    {
      IOResponse<StatusMappingDialogData> response = null;

      // get env details from loaded models
      var models = BrowserApplication.Instance.Application.GetModels();
      // Both ids must be non-null to use the loaded models; if either is null the saved file is
      // used instead. Data built here is not written to the file.
      if (models.AccountId != null && models.ProjectId != null)
      {
        response = new IOResponse<StatusMappingDialogData>()
        {
          Data = new StatusMappingDialogData()
          {
            AccountId = models.AccountId,
            ProjectId = models.ProjectId
          },
          Success = true
        };
      }
      else
      {
        response = LoadDialogData();
      }

      return Json.Serialise(response);
    }

    string IStatusMappingHostObjectCB.SaveDialogData(string data)
    {
      return Json.Serialise(SaveDialogData(data));
    }

    string IStatusMappingHostObjectCB.GetStatusMap(string accountId, string projectId)
    {
      return Json.Serialise(StatusMap.Instance.GetStatusMap(accountId, projectId));
    }

    string IStatusMappingHostObjectCB.SaveStatusMap(string statusMap)
    {
      return Json.Serialise(StatusMap.Instance.SaveStatusMap(statusMap));
    }

    void IStatusMappingHostObjectCB.OnClose()
    {
      Close();
    }

    void IStatusMappingHostObjectCB.LaunchBrowser(string url, bool sign)
    {
      BrowserApplication.Instance.Application.LaunchBrowser(url, sign);
    }

    void IStatusMappingHostObjectCB.LaunchHelp(string pageId)
    {
      BrowserApplication.Instance.Application.LaunchHelp(pageId);
    }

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
    /// `MinimumSize` adds the border size (`Size` minus `ClientSize`) to the client minimum of 640
    /// by 458. For example, with 16 px of horizontal border the minimum outer width is 656.
    /// </summary>
    private void InitializeComponent()
    {
      SuspendLayout();
      Name = nameof(StatusMappingForm);
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(840, 566);
      MaximizeBox = false;
      MinimizeBox = false;
      MinimumSize = new System.Drawing.Size(640 + Size.Width - ClientSize.Width, 458 + Size.Height - ClientSize.Height);
      ShowIcon = false;
      ResumeLayout(false);
    }
  }
}
