using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Otg.Client
{
    public static class ObjectIdMapper
    {
        /// <summary>
        /// Returns a set (HashSet) of OTG ids from the OTG ids array. Any zero or null value in the mapping is ignored.
        /// </summary>
        /// <param name="rawOtgIds">List of OTG ids with the index in array matching the location in the OTG data file.</param>
        /// <returns>A set of valid OTG ids.</returns>
        public static ISet<uint> OtgIds(IEnumerable<uint> rawOtgIds)
        {
            // Zero marks a slot with no stored id, so it is dropped, and repeated ids collapse
            // into one entry.
            return new HashSet<uint>(rawOtgIds.Where(otgId => otgId != 0));
        }

        /// <summary>
        /// Returns a mapping between LMV ids (Forge Viewer) and OTG ids. Any zero or null value in the mapping is ignored.
        /// </summary>
        /// <param name="rawOtgIds">List of OTG ids with the index in array matching the location in the OTG data file.</param>
        /// <returns>A mapping between LMV ids and corresponding OTG ids.</returns>
        public static IReadOnlyDictionary<uint, uint> LmvIdToOtgIdMapping(IEnumerable<uint> rawOtgIds)
        {
            // The position in the sequence is the LMV id, counted from 0.
            uint lmvId = 0;
            var lmvIdToOtgIdMapping = new Dictionary<uint, uint>();
            foreach (var otgId in rawOtgIds)
            {
                if (otgId != 0) { lmvIdToOtgIdMapping.Add(lmvId, otgId); }
                // Zero slots still advance the counter so later ids keep their position, e.g. [0,
                // 7, 0, 9] gives {1: 7, 3: 9}.
                lmvId++;
            }

            return lmvIdToOtgIdMapping;
        }

        /// <summary>
        /// Returns a mapping between OTG ids and LMV ids (Forge Viewer). Any zero or null value in the mapping is ignored.
        /// </summary>
        /// <param name="rawOtgIds">List of OTG ids with the index in array matching the location in the OTG data file.</param>
        /// <returns>A mapping between OTG ids and corresponding LMV ids.</returns>
        public static IReadOnlyDictionary<uint, uint> OtgIdToLmvIdMapping(IEnumerable<uint> rawOtgIds)
        {
            uint lmvId = 0;
            var otgIdToLmvId = new Dictionary<uint, uint>();
            foreach (var otgId in rawOtgIds)
            {
                // The indexer is used instead of Add, so a repeated OTG id keeps the last LMV id,
                // e.g. [5, 5] gives {5: 1} rather than throwing.
                if (otgId != 0) { otgIdToLmvId[otgId] = lmvId; }
                lmvId++;
            }

            return otgIdToLmvId;
        }
    }
}
