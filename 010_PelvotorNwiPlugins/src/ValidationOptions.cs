using System;

namespace Pelvotor.Nwi.Plugins
{
    // Command options
    public class ValidationOptions
    {
        /// <summary>
        /// Model coordination defaults to multiple issues, design coordination to single, with no
        /// preferred model source.
        /// </summary>
        public ValidationOptions()
        {
            PreferredModelSource = ModelPreference.Neither;
            AllowIssueCreation = true;
            AllowLocalFiles = true;
            MCViewIssueMode = IssueMode.Multiple;
            MCCreateIssueMode = IssueMode.Multiple;
            DCViewIssueMode = IssueMode.Single;
            DCCreateIssueMode = IssueMode.Single;
        }

        /// <summary>
        /// True by default; when false, issues can only be viewed, not created.
        /// </summary>
        public bool AllowIssueCreation { get; set; }
        public ModelPreference PreferredModelSource { get; set; }       // Whether to prefer viewables that show the clashes on files or models (if, of course, both exist)
        /// <summary>
        /// True by default, so local files are accepted unless a caller turns this off.
        /// </summary>
        public bool AllowLocalFiles { get; set; }
        public IssueMode MCViewIssueMode { get; set; }                  // Mode for model coordination
        public IssueMode MCCreateIssueMode { get; set; }                // Mode for model coordination
        public IssueMode DCViewIssueMode { get; set; }                  // Mode for design coordination
        public IssueMode DCCreateIssueMode { get; set; }                // Mode for design coordination
    }
}
