// Stand-in for the aggregate service's side of the model set picker: the model set's saved view is
// also an aggregate (of the view's id) in the model set's root folder, seeded from
// data/picker/aggregates.json into the aggregates of Aggregates.cs.
using Newtonsoft.Json.Linq;

namespace CloudServices
{
    public partial class CloudServer
    {
        void MapPicker()
        {
            foreach (JObject aggregate in ReadData("picker/aggregates.json"))
            {
                _aggregates[(string)aggregate["id"]] = aggregate;
            }
        }
    }
}
