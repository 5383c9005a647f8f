/*
 * Groups a model's URL, version data and AEC model data in one holder; Clone returns a new holder
 * whose three properties take the same values as this one.
 */
using System.Runtime.CompilerServices;
using Pelvotor.Nwi.Common;

using Color = System.Drawing.Color;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelData
    {
        public ModelUrl Url { get; set; }
        public ModelVersionData Model { get; set; }
        public AecModelData AecModelData { get; set; }
        
        public ModelData Clone()
        {
            return new ModelData()
            {
                Url = this.Url,
                Model = this.Model,
                AecModelData = this.AecModelData
            };
        }
    }
}
