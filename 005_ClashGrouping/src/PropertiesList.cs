/*
 * Collects category and property names from both composite items of every clash result in the
 * clash service's test data, to feed the rule combo boxes. Each call walks the data again and
 * returns a snapshot list of distinct names, or an empty list when there is no test data.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.Clash;

namespace ClashGrouping
{
    /// <summary>The property categories of the clash results' items, read afresh on each call.</summary>
    internal class PropertiesList
    {
        public static PropertiesList Instance { get; } = new PropertiesList();

        IEnumerable<PropertyCategory> Categories()
        {
            return (ClashService.TheService.TestsData?.AllItems ?? Enumerable.Empty<SavedItem>()).OfType<ClashResult>()
                .SelectMany(r => new[] { r.CompositeItem1, r.CompositeItem2 }).Where(i => i != null)
                .SelectMany(i => i.PropertyCategories);
        }

        public IEnumerable<string> GetCategoryNames()
        {
            return Categories().Select(c => c.DisplayName).Distinct().ToList();
        }

        public IEnumerable<string> GetPropertyNames(string category)
        {
            // Merges the properties of every category that shares this display name.
            return Categories().Where(c => c.DisplayName == category).SelectMany(c => c.Properties).Select(p => p.DisplayName).Distinct().ToList();
        }
    }
}
