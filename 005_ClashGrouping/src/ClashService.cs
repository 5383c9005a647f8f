/*
 * Maps clash results to their nearest grid intersection by keeping the main document's active grid
 * system cached. The constructor reads the grids, listens for grid changes and main-document
 * switches, and each handler refreshes the cache. GetGridIntersection then queries that cache.
 */
using System;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.Pelvotor.Api.DocumentParts;

namespace ClashGrouping
{
    class ClashService
    {
        public virtual DocumentClash ClashDoc
        {
            get
            {
                return Autodesk.Pelvotor.Api.Application.MainDocument.GetClash();
            }
        }

        public virtual Autodesk.Pelvotor.Api.Clash.DocumentClashTests TestsData { get { return ClashDoc?.TestsData; } }

        public bool ModelHasGridsAndLevels { get { return m_grid_system != null; } }

        private DocumentGrids m_grids;
        private GridSystem m_grid_system;

        public ClashService()
        {
            m_grids = Autodesk.Pelvotor.Api.Application.MainDocument.Grids;
            m_grids.Changed += grids_Changed;
            UpdateGridSystem();
            // Takes each new main document's grids, so intersections follow whichever document is
            // main, as ClashDoc does.
            Autodesk.Pelvotor.Api.Application.MainDocumentChanged += MainDocument_Changed;
        }

        void MainDocument_Changed(object sender, EventArgs e)
        {
            // Detaches from the old document's grids before swapping, so their later changes
            // cannot overwrite the cached system.
            m_grids.Changed -= grids_Changed;
            m_grids = Autodesk.Pelvotor.Api.Application.MainDocument.Grids;
            m_grids.Changed += grids_Changed;
            UpdateGridSystem();
        }

        void grids_Changed(object sender, EventArgs e)
        {
            UpdateGridSystem();
        }

        void UpdateGridSystem()
        {
            // This can be null, which both ModelHasGridsAndLevels and GetGridIntersection treat as
            // having no grid.
            m_grid_system = m_grids.ActiveSystem;
        }

        public GridIntersection GetGridIntersection(IClashResult result)
        {
            // Returns null when there is no result or no active grid system.
            if (result == null || (m_grid_system == null))
                return null;

            return m_grid_system.ClosestIntersection(result.Center);
        }

        /// <summary>
        /// The constructor reads the main document's grids as soon as the class is initialized.
        /// </summary>
        public static ClashService TheService = new ClashService();
    }
}
