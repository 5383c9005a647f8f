/*
 * Web view messages: each concrete class derives from the abstract IWebViewMessage, sets Type in
 * its constructor to one WebMessageType string, and exposes read-only payload properties filled
 * from constructor arguments. Because Type has a protected setter, only derived classes assign it,
 * so a message's type is fixed once built. The static classes at the end hold string constants for
 * message types, issue creation modes, model error icons and model sources.
 */
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    /// <summary>
    /// An abstract class despite the leading I, so subclasses inherit Type and its protected
    /// setter.
    /// </summary>
    public abstract class IWebViewMessage
    {
        public string Type { get; protected set; }
    }

    public class RefreshWebViewMessage : IWebViewMessage
    {
        /// <summary>
        /// Carries no payload; Type alone identifies the message.
        /// </summary>
        public RefreshWebViewMessage()
        {
            Type = WebMessageType.REFRESH;
        }
    }

    public class NotificationWebViewMessage : IWebViewMessage
    {
        /// <summary>
        /// Level and message are stored as given, with no check for null or for allowed level
        /// values.
        /// </summary>
        public NotificationWebViewMessage(string level, string message)
        {
            Type = WebMessageType.NOTIFICATION;
            Level = level;
            Message = message;
        }

        public string Level { get; }
        public string Message { get; }
    }

    public class SelectPushPinWebViewMessage : IWebViewMessage
    {
        public SelectPushPinWebViewMessage(string pushPinId)
        {
            Type = WebMessageType.SELECT_PUSHPIN;
            PushPinId = pushPinId;
        }

        public string PushPinId { get; }
    }

    public class CreateIssuesWebViewMessage : IWebViewMessage
    {
        /// <summary>
        /// Stores the list reference passed in, so later changes to that list show through
        /// IssuesData.
        /// </summary>
        public CreateIssuesWebViewMessage(IList<CreateIssueData> issuesData)
        {
            Type = WebMessageType.CREATE_ISSUES;
            IssuesData = issuesData;
        }

        public IList<CreateIssueData> IssuesData { get; }
    }

    public class UpdatePushPinWebViewMessage : IWebViewMessage
    {
        /// <summary>
        /// Pairs a pin id with full PushPinData; this constructor does not compare pushPinId with
        /// PushPinData.Identifier.
        /// </summary>
        public UpdatePushPinWebViewMessage(string pushPinId, PushPinData pushPinData)
        {
            Type = WebMessageType.UPDATE_PUSHPIN;
            PushPinId = pushPinId;
            PushPinData = pushPinData;
        }

        public string PushPinId { get; }
        public PushPinData PushPinData { get; }
    }

    /// <summary>
    /// One entry per issue in an UpdateClashIssuesWebViewMessage: an issue id with a clash status
    /// string.
    /// </summary>
    public class UpdateClashIssueData
    {
        public string IssueId { get; set; }
        public string ClashStatus { get; set; }
    }

    public class UpdateClashIssuesWebViewMessage : IWebViewMessage
    {
        public UpdateClashIssuesWebViewMessage(IList<UpdateClashIssueData> issuesData)
        {
            Type = WebMessageType.UPDATE_CLASH_ISSUES;
            IssuesData = issuesData;
        }

        public IList<UpdateClashIssueData> IssuesData { get; }
    }

    public class LaunchBrowserWebViewMessage : IWebViewMessage
    {
        /// <summary>
        /// The url is stored unchecked.
        /// </summary>
        public LaunchBrowserWebViewMessage(string url)
        {
            Type = WebMessageType.LAUNCH_BROWSER;
            Url = url;
        }

        public string Url { get; }
    }

    /// <summary>
    /// Candidate values for ModelCollection.IssueCreationMode, which is a plain string and not
    /// restricted to them.
    /// </summary>
    public static class IssueCreationModes
    {
        public const string HIDDEN = "HIDDEN";
        public const string DISABLED = "DISABLED";
        public const string STANDARD = "STANDARD";
        public const string MODEL_SET = "MODEL_SET";
    }


    public static class ModelErrorIcon
    {
        public const string INFO = "INFO";
        public const string ERROR = "ERROR";
    }

    public static class ModelSource
    {
        public const string DESKTOP_CONNECTOR = "DesktopConnector";
        public const string MODEL_COORDINATION = "ModelCoordination";
    }

    /// <summary>
    /// Each constant is assigned to Type by exactly one message class above, seven constants for
    /// seven classes.
    /// </summary>
    public static class WebMessageType
    {
        public const string REFRESH = "refresh";
        public const string NOTIFICATION = "notification";
        public const string SELECT_PUSHPIN = "select_pushpin";
        public const string CREATE_ISSUES = "create_issues";
        public const string UPDATE_PUSHPIN = "update_pushpin";
        public const string UPDATE_CLASH_ISSUES = "update_clash_issues";
        public const string LAUNCH_BROWSER = "launch_browser";
    }
}
