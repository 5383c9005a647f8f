/*
 * Enumerations shared across the plugin for server choice, model origin, model errors, issue mode,
 * model preference, issues panel state, and the results of selecting, updating and creating issues
 * and of saving a view. No member has an explicit value, so each one's number is its position
 * counting from zero.
 */
using System;

namespace Pelvotor.Nwi.Plugins
{
    public enum ServerSelect
    {
        Default,
        Staging,
        QA,
        Dev,
        Local
    }

    public enum ModelSource
    {
        LocalFile,    // local file path
        ModelCoordination,      	// ACC model
        DesktopConnector        // DC file
    }

    public enum ModelError
    {
        NoModels,
        MultipleModels,
        MultipleProjects,
        MultipleModelSets,
        DesktopConnectorError,
        UnsupportedModelType,
        MixedModelSourceError	// Cannot process both ACC and Desktop Connector models
    }

    // IssueMode - in order of preference (most controlling first)
    public enum IssueMode
    {
        Disabled,
        Single,
        Multiple
    }

    public enum ModelPreference
    {
        ModelCoordination,
        DesktopConnector,
        Neither
    }

    public enum IssuesPanelStatus
    {
        Waiting,
        Ready,
        Error
    }

    public enum SelectIssueResult
    {
        Unavailable,
        NoIssue,
        Failed,
        Success
    }
    public enum UpdateIssuesResult
    {
        Unavailable,
        NoIssues,
        Failed,
        Success
    }
    public enum CreateIssuesResult
    {
        /// <summary>
        /// Unavailable0 to Unavailable2 are 0 to 2, Success is 5 and UnsupportedGrouping is 10, so
        /// inserting a member earlier in the list shifts every later value.
        /// </summary>
        Unavailable0,
        Unavailable1,
        Unavailable2,
        UnsupportedModel,
        Failed,
        Success,
        Cancelled,
        NoCameraSingle,
        NoCameraPlural,
        UnsupportedViewpoint,
        UnsupportedGrouping
    }

    public enum SaveViewResult
    {
        OK,
        Cancel,
        Local
    }
}
