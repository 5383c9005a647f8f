/*
 * Plain data shapes for model sets: the set with its root folder and folders, a version of the set
 * with its models, and a page of tip models with a NextUrl.
 */
using System;
using System.Collections.Generic;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class ModelSetData
    {
        public Guid ModelSetId { get; set; }

        public string RootFolder { get; set; }

        public bool IsDisabled { get; set; }

        public List<ModelSetFolderData> Folders { get; set; }
    }

    [Serializable]
    public class ModelSetFolderData
    {
        public string FolderUrn { get; set; }
    }

    [Serializable]
    public class ModelSetVersionData
    {
        public Guid ModelSetId { get; set; }

        /// <summary>
        /// Nullable, so a version record may carry no version number.
        /// </summary>
        public int? Version { get; set; }

        public List<ModelVersionData> Models { get; set; }
    }

    [Serializable]
    public class TipModelsPage
    {
        public List<ModelVersionData> Models { get; set; }

        public Uri NextUrl { get; set; }
    }
}
