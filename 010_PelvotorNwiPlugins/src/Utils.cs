using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api.DocumentParts;
using Autodesk.Pelvotor.Api.Interop;

namespace Pelvotor.Nwi.Plugins
{
  public static class Utils
  {
    private static string _errorHtml;

    public static bool TryForceSignIn()
    {
      return (Autodesk.Pelvotor.Api.Application.Gui.IsSignedIn()
        || Autodesk.Pelvotor.Api.Application.Gui.SignIn());
    }

    public static Autodesk.Pelvotor.Api.Model GetModelForItem(Autodesk.Pelvotor.Api.ModelItem modelItem)
    {
      var pathId = Autodesk.Pelvotor.Api.Application.MainDocument.Models.CreatePathId(modelItem);
      return Autodesk.Pelvotor.Api.Application.MainDocument.Models[pathId.ModelIndex];
    }

    public static Common.ViewableData FindViewableInBubble(Common.Bubble bubble, string viewableName)
    {
      // An exact, case-sensitive name match is tried first; a null bubble yields null.
      Common.ViewableData viewable = bubble?.Viewables
        .FirstOrDefault(v => string.Equals(v.Name, viewableName));
      if (viewable == null && bubble != null)
      {
        // When the name is a .nwc file and the bubble holds only one viewable, that single
        // viewable is taken as the match.
        if (bubble.Viewables.Count == 1
          && viewableName.EndsWith(".nwc", StringComparison.OrdinalIgnoreCase))
        {
          viewable = bubble.Viewables[0];
        }
      }
      return viewable;
    }

    public static string MakeDerivativeServiceUrl(
      Common.DerivativeServiceConfig config, string resourceUrn, string acmSessionId)
    {
      // The ":derivativeurn" placeholder is removed and the escaped URN appended; for example host
      // "h" and path "/d/:derivativeurn" with URN "u" give "h/d/u".
      var urlbase = config.CdnHost + config.CdnDerivativesPath.Replace(":derivativeurn", "")
        + Uri.EscapeUriString(resourceUrn);
      // The session query is added only when a non-blank session id is given.
      if (!string.IsNullOrWhiteSpace(acmSessionId))
      {
        urlbase += "?acmsession=" + acmSessionId;
      }
      return urlbase;
    }

    /// <summary>
    /// Only writes to the application log; nothing is shown to the user.
    /// </summary>
    public static void AssertAndLog(string message)
    {
      BrowserApplication.Instance.Application.LogLine(message);
    }

    public static bool isFunctionAvailable(System.Type type, string functionName)
    {
      // GetMember returns an empty array, not null, when nothing matches, so the length test
      // decides.
      return type.GetMember(functionName) != null && type.GetMember(functionName).Length > 0;
    }

    public static string GetErrorHtml(string host)
    {
      // The template is read once and cached; the host is filled in on each call.
      if (string.IsNullOrWhiteSpace(_errorHtml))
      {
        _errorHtml = File.ReadAllText(Path.Combine(
          Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "templates", "offline-html.template"))
          .Replace("{OfflineText}", BrowserApplication.Instance.StringProvider.GetString("CannotLoadUrlText"));
      }
      return _errorHtml
          .Replace("{OfflineDevText}", string.Format(
            BrowserApplication.Instance.StringProvider.GetString("CannotLoadUrlDevTextFmt"), host));
    }

    /// <summary>
    /// Show a message to the user.  Using the standard MessageBox.
    /// </summary>
    /// <param name="message">Message text.</param>
    /// <param name="icon">Message icon.</param>
    /// <param name="buttons">Message buttons (see MessageBoxButtons for exact behaviour).</param>
    /// <param name="defaultButton">Message default button.</param>
    /// <returns>Result of message box (which button clicked).</returns>
    public static DialogResult ShowMessage(string message,
      MessageBoxIcon icon = MessageBoxIcon.None,
      MessageBoxButtons buttons = MessageBoxButtons.OK,
      MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
    {
      var caption = BrowserApplication.Instance.StringProvider.GetString("ProgramName");
      return MessageBox.Show(message, caption, buttons, icon, defaultButton);
    }

    /// <summary>
    /// Post a message to the Pelvotor Message Center (if the category is valid).
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="title">The title.</param>
    /// <param name="details">The details.</param>
    /// <returns>True if the category was valid.</returns>
    public static bool PostToMessageCenter(string category, string title, string details)
    {
      // An unknown category name posts nothing and returns false.
      if (Enum.TryParse<Autodesk.Pelvotor.Api.MessageCenterCategory>(category, out var messageCategory))
      {
        const string sourceId = "nwia";
        var sourceName = BrowserApplication.Instance.StringProvider.GetString("ProgramName");
        LcUMessageCenter.Post(sourceId, sourceName, messageCategory, title, details);
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
