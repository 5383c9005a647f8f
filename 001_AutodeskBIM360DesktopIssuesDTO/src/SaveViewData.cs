/*
 * Data for saving a view: SaveViewData holds a title, description, privacy flag and chosen file
 * version, while FileVersionCollection lists selectable FileVersion entries with a default.
 */
using System.Collections.Generic;

namespace Autodesk.BIM360.DesktopIssues.DTO
{
    public class FileVersion
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class FileVersionCollection
    {
        /// <summary>
        /// An int of the same type as FileVersion.Id; nothing here checks it appears in
        /// FileVersions.
        /// </summary>
        public int DefaultFileVersion { get; set; }
        public IList<FileVersion> FileVersions { get; set; }
    }

    public class SaveViewData
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsPrivate { get; set; }
        public int FileVersion { get; set; }
    }
}
