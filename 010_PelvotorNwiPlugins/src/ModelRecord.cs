/*
 * Holds the result of resolving a model: either the model with its account, project, region and
 * optional model set and view identifiers, or an error. Properties are set only by the
 * constructors.
 */
using System;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelRecord
    {
        /// <summary>
        /// Leaves both Model and Error null, so Valid is false even though no error is reported.
        /// </summary>
        public ModelRecord(ModelSource source)
        {
            ModelSource = source;
            Model = null;
            Error = null;
        }

        public ModelRecord(ModelSource source, Autodesk.BIM360.DesktopIssues.DTO.Model model, Guid accountId, Guid projectId, string region, Guid? modelSetId = null,
            int? modelSetVersion = null, Guid? viewId = null, bool isExplicit = false)
        {
            ModelSource = source;
            Model = model;
            AccountId = accountId;
            ProjectId = projectId;
            Region = region;
            ModelSetId = modelSetId;
            ModelSetVersion = modelSetVersion;
            ViewId = viewId;
            IsExplicit = isExplicit;
            Error = null;
        }

        /// <summary>
        /// Identifiers keep their default values here: empty Guids, a null region and no model set.
        /// </summary>
        public ModelRecord(ModelSource source, ModelError error)
        {
            ModelSource = source;
            Model = null;
            Error = error;
        }
        /// <summary>
        /// Both failure constructors make this false; the full constructor makes it true only when
        /// the model passed in is non-null.
        /// </summary>
        public bool Valid => Error == null && Model != null;

        public ModelSource ModelSource { get; private set; }
        public Autodesk.BIM360.DesktopIssues.DTO.Model Model { get; private set; }
        public Guid AccountId { get; private set; }
        public Guid ProjectId { get; private set; }
        public string Region { get; private set; }
        public Guid? ModelSetId { get; private set; }
        public int? ModelSetVersion { get; private set; }
        public Guid? ViewId { get; private set; }
        public bool IsExplicit { get; private set; }
        public ModelError? Error { get; private set; }
    }
}
